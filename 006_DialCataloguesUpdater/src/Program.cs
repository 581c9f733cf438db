/*
 * Runs UpdaterForm as a single instance: if Processing.IsProcessRunning reports another run, the
 * app exits at once. Otherwise it reads an optional error-log path from the command line, sets up
 * Windows Forms rendering and starts the message loop, where any unhandled UI-thread exception is
 * logged and ends the loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Dial.WindowsProcessing;

namespace Dial.Catalogues.Updater
{
    public static class Program
    {
        private static string? _errorLogFileName;

        [STAThread]
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void Main()
        {
            if (Processing.IsProcessRunning())
            {
                Application.Exit();
                return;
            }
            var commandLineArray = Environment.GetCommandLineArgs();
            // Index 0 is the executable path, so index 12 is the twelfth argument, the position
            // where StartUpdater places its log file; the length check keeps shorter command lines
            // from throwing.
            if (commandLineArray.Length > 12) { _errorLogFileName = commandLineArray[12]; }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += Application_ThreadException;
            Application.Run(new UpdaterForm());
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (!string.IsNullOrEmpty(_errorLogFileName))
            {
                // Write failures are swallowed so the handler cannot throw again while handling an
                // exception.
                try { TextFileUtilities.WriteToTextFile(_errorLogFileName, e.Exception.Message); }
                catch { }
            }
            Application.ExitThread();
        }
    }
}
