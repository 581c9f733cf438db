/*
 * Process helpers: one checks by process name whether another instance of the running program
 * exists, the other starts a program and, if asked, blocks until it exits.
 */
using System.Diagnostics;
using System.Linq;

namespace Dial.WindowsProcessing
{
    public static class Processing
    {
        /// <summary>
        /// True when another process of the same program as the current one is running.
        /// </summary>
        public static bool IsProcessRunning()
        {
            using (Process current = Process.GetCurrentProcess())
            {
                // Processes are matched by name, and the current one is excluded by id, so a lone
                // instance yields false.
                return Process.GetProcessesByName(current.ProcessName).Any(process => process.Id != current.Id);
            }
        }

        public static Process StartProcess(string fileName, ProcessWindowStyle windowStyle, string arguments, bool waitForExit)
        {
            Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { WindowStyle = windowStyle, UseShellExecute = false });
            if (waitForExit) process?.WaitForExit();
            return process;
        }
    }
}
