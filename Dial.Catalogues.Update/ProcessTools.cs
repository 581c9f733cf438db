using System.Diagnostics;

namespace Dial.Catalogues.Update
{
    internal static class ProcessTools
    {
        internal static bool IsRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length != 0;
        }

        /// <summary>
        /// Asks every process of that name to close its main window, and ends it if it has not
        /// exited after ten seconds.
        /// </summary>
        internal static void Close(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    process.CloseMainWindow();
                    if (!process.WaitForExit(10000))
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
        }
    }
}
