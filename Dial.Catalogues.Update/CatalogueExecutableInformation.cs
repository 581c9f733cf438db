using System;
using System.Diagnostics;
using System.IO;
using Dial.WindowsProcessing;

namespace Dial.Catalogues.Update
{
    /// <summary>
    /// The catalogue program that an update closes and starts again.
    /// </summary>
    public class CatalogueExecutableInformation
    {
        public CatalogueExecutableInformation(string executableFileName, string startupArguments)
        {
            if (!File.Exists(executableFileName)) throw new FileNotFoundException("The catalogue executable does not exist.", executableFileName);

            ExecutableFileName = executableFileName;
            StartupArguments = startupArguments ?? string.Empty;

            // A file without version information counts as version 0.0.
            Version version;
            Version = Version.TryParse(FileVersionInfo.GetVersionInfo(executableFileName).FileVersion, out version) ? version : new Version(0, 0);
        }

        public string ExecutableFileName { get; }

        public string StartupArguments { get; }

        public Version Version { get; }

        /// <summary>
        /// Process names leave out the extension.
        /// </summary>
        internal string ProcessName => Path.GetFileNameWithoutExtension(ExecutableFileName);

        internal bool IsRunning => ProcessTools.IsRunning(ProcessName);

        internal void Start()
        {
            Processing.StartProcess(ExecutableFileName, ProcessWindowStyle.Normal, StartupArguments, false);
        }
    }
}
