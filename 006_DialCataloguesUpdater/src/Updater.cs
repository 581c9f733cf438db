/*
 * Watches for a catalogue update and launches the external updater. CheckForUpdates runs once when
 * an instance is built and then on every tick of a one-minute DispatcherTimer. When a check
 * reports true, OnUpdateAvailable stops the timer, ending the polling, and raises UpdateAvailable.
 * StartUpdater then starts the updater executable with a fixed, position-dependent argument list,
 * and CloseUpdater aborts a check still running in the detector.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Windows.Threading;
using Dial.Catalogues.UpdateDetection;

namespace Dial.Catalogues.Updater
{
    internal partial class Updater
    {
        public event Action? UpdateAvailable;
        private string _productversion;
        private DispatcherTimer? _timer;
        private IUpdateDetector? _updateDetector;

        private readonly string _manufName;
        private readonly string _databasePath;
        private readonly int _langId;

        public Updater(string manufName, string databasePath, int langId) : this(manufName, databasePath, langId, Assembly.GetExecutingAssembly()) { }

        public Updater(string manufName, string databasePath, int langId, Assembly assembly)
        {
            _manufName = manufName;
            _databasePath = databasePath;
            _langId = langId;

            // When Location is empty or whitespace, as for an assembly loaded from a single-file
            // bundle, the version is read from <assembly name>.dll in the app's base directory
            // instead.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(string.IsNullOrWhiteSpace(assembly.Location) ? Path.Combine(AppContext.BaseDirectory, assembly.GetName().Name + ".dll") : assembly.Location);
            _productversion = fileVersionInfo.ProductVersion!;

            // The timer must exist before the first check, because OnUpdateAvailable stops it
            // through a null-forgiving dereference.
            InitializeUpdateTimer();
            CheckForUpdates(this, EventArgs.Empty);
        }

        public void StartUpdater()
        {
            // Every argument is quoted and followed by a space, except the last; the receiver
            // reads them by position, so their order and count must be kept.
            var parameter = new StringBuilder();
            parameter.AppendFormat("\"{0}\" ", Application.ExecutablePath);
            // The language id fills one argument twice, e.g. 7 gives "7 7".
            parameter.AppendFormat("\"{0} {1}\" ", _langId, _langId);
            parameter.AppendFormat("\"{0}\" ", _databasePath);
            parameter.AppendFormat("\"{0}\" ", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), $"RalneRen PlugIns\\{_manufName}\\Updates")); // Updatepfad
            parameter.AppendFormat("\"http://www.catalogue-plugins.example/{0}/CatalogueUpdateInformation.bin\" ", _manufName);
            parameter.AppendFormat("\"http://www.catalogue-plugins.example/{0}/CatalogueDatabaseUpdateIndex.bin\" ", _manufName);
            // This empty argument keeps the following values in their positions.
            parameter.Append("\"\" ");
            parameter.Append("\"3\" "); // Updateart
            parameter.Append("\"0\" "); // RalneRen Lizenz überschreiben
            parameter.Append("\"1\" "); // Automatisches neustarten
            parameter.Append("\"1\" "); // Automatisches Update
            parameter.AppendFormat("\"{0}\" ", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), $"RalneRen PlugIns\\{_manufName}\\Logs\\UpdateErrors.log")); // Logfile
            parameter.Append("\"1\" "); // Verbose
            parameter.Append("\"4000\""); // Max Updategröße

            Dial.WindowsProcessing.Processing.StartProcess(UpdaterHelper.GetUpdaterPath(), ProcessWindowStyle.Normal, parameter.ToString(), false);
        }

        private void InitializeUpdateTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += CheckForUpdates;
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 60000);
            _timer.Start();
        }

        private void OnUpdateAvailable(bool? updateAvailable) // results true if there is an update available
        {
            // Both null and false are ignored; only a definite true stops polling.
            if (updateAvailable is not true) return;
            _timer!.Stop();
            InvokeUpdateAvailable();
        }

        private void InvokeUpdateAvailable()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null reference.
            var handler = UpdateAvailable;
            handler?.Invoke();
        }

        public void CloseUpdater()
        {
            if (_updateDetector != null) _updateDetector.AbortUpdateCheck();
        }
    }
}
