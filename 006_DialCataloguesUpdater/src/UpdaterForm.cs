/*
 * Runs a Windows Forms window that updates catalogue programs and their databases from a list of
 * update entries, showing progress in a bar, a status label and a running report. The constructor
 * loads the entries from an XML settings file or from the command line. For each entry it builds
 * one catalogue update manager and one database update manager, whose events are marshalled onto
 * the UI thread with Invoke. On load, the catalogue manager of the first entry runs. When it
 * succeeds, the database managers run one after another, and each finish or abort handler advances
 * _currentUpdaterIndex. That shared index selects the entry, the managers, the database folder and
 * the error log used by every handler. AutoClose ends the application when the chain stops.
 */
#region USING DIRECTIVES

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

using Dial.Catalogues.Update;
using Dial.Catalogues.Updater.Data;
using Dial.Common;
using Dial.Data.OleDatabases;
using Dial.Net;

using Application = System.Windows.Forms.Application;
using Path = System.IO.Path;

using DirectoryInfo = System.IO.DirectoryInfo;
using FileInfo = System.IO.FileInfo;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Resources = Dial.Catalogues.Updater.Properties.Resources;

#endregion

namespace Dial.Catalogues.Updater
{
    /// <summary>
    /// For index i, _updateData, the two manager lists and _databasePaths describe the same entry.
    /// This holds only for the entries the constructor finished processing.
    /// </summary>
    public class UpdaterForm : Form
    {
        #region FIELDS

        /// <summary>
        /// Close delay in milliseconds, handed to the timer. It is the largest
        /// DelayTimeBeforeUpdaterIsClosed among the entries processed so far, and stays 0 until the
        /// first entry is read.
        /// </summary>
        int _autoCloseDelay;
        /// <summary>
        /// Becomes true as soon as any processed entry sets CloseUpdaterAutomatically, and never
        /// goes back to false.
        /// </summary>
        bool _autoCloseAfterUpdate;
        /// <summary>
        /// Position of the entry being worked on. Handlers index _updateData and the manager lists
        /// with it, so it must stay inside their range between events.
        /// </summary>
        int _currentUpdaterIndex;
        /// <summary>
        /// Entries produced by the parsers. It stays null if parsing threw, and in that case the
        /// other lists are never created.
        /// </summary>
        IList<UpdateData> _updateData;
        /// <summary>
        /// Directory of each entry's database file. Folder permissions are applied to it in the
        /// constructor and again when a database download request is handled.
        /// </summary>
        IList<string> _databasePaths;
        /// <summary>
        /// Catalogue managers, one per entry. Each is added before the database timestamp is read,
        /// so after a timestamp failure this list holds one more item than the database list.
        /// </summary>
        IList<StandardCatalogueUpdateManager> _catalogueUpdateManagers;
        /// <summary>
        /// Database managers, one per entry. The Finished and Aborted handlers walk them in order.
        /// </summary>
        IList<StandardCatalogueDatabaseUpdateManager> _databaseUpdateManagers;

        System.ComponentModel.IContainer components;
        Label label1;
        ProgressBar progressBar1;
        PictureBox pictureBox1;
        TextBox textBoxReport;
        /// <summary>
        /// Delays Application.Exit when a close delay is set. It is created with components, so
        /// Dispose releases it.
        /// </summary>
        System.Windows.Forms.Timer timerCloseDelay;

        #endregion FIELDS

        #region CONSTRUCTORS

        /// <summary>
        /// Builds and wires every manager before the form is shown. Any failure here calls
        /// AutoClose(true), which exits whether or not auto-close was requested. The Obsolete
        /// attribute passes the SYSLIB0011 warning on to code that constructs this form.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization " +
                    "is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public UpdaterForm()
        {
            // Controls must exist before the settings code runs, because the failure paths below
            // write to textBoxReport.
            InitializeComponent();

            // Source precedence: UpdateSettings.xml next to the executable comes first, then a
            // path given after -xml, then the raw argument list.
            try
            {
                string updateSettingsFileName = System.IO.Path.Combine(Application.StartupPath, "UpdateSettings.xml");
                if (File.Exists(updateSettingsFileName))
                {
                    _updateData = XmlUpdateDataParser.Parse(updateSettingsFileName);
                }
                else
                {
                    // Element 0 of GetCommandLineArgs is the program path, so
                    // CommandLineDataParser also receives that element.
                    string[] args = Environment.GetCommandLineArgs();
                    bool xmlUsed = false;

                    for (int i = 0; i < args.Length; i++)
                    {
                        if (args[i] == "-xml")
                        {
                            // If -xml is the last argument, args[i + 1] throws
                            // IndexOutOfRangeException, which reaches the catch below like any
                            // parse failure.
                            updateSettingsFileName = args[i + 1];
                            _updateData = XmlUpdateDataParser.Parse(updateSettingsFileName);
                            xmlUsed = true;

                            break;
                        }
                    }

                    if (!xmlUsed)
                    {
                        _updateData = CommandLineDataParser.Parse(args);
                    }
                }
            }
            catch (Exception exception)
            {
                // _updateData is still null here, so WriteErrorLog finds no log file and writes
                // nothing. _autoCloseDelay is still 0, so AutoClose(true) calls Application.Exit
                // at once. The return leaves the manager lists null, and StartCatalogueUpdate
                // later reports that as an exception.
                AddStatusMessage(Resources.StatusInvalidArgument);

                WriteErrorLog(exception.Message);
                AutoClose(true);
                return;
            }

            _catalogueUpdateManagers = new List<StandardCatalogueUpdateManager>();
            _databaseUpdateManagers = new List<StandardCatalogueDatabaseUpdateManager>();
            _databasePaths = new List<string>();

            _currentUpdaterIndex = 0;

            // A failure on any entry force-closes and breaks out of the loop. Later entries get no
            // managers, and the close delay covers only the entries read before the failing one.
            for (int i = 0; i < _updateData.Count; i++)
            {
                UpdateData data = _updateData[i];

                CatalogueExecutableInformation catalogueExecutable;
                try
                {
                    catalogueExecutable = new CatalogueExecutableInformation(data.CatalogueExecutableFilename, data.CatalogueStartupArguments);
                }
                catch (Exception ex)
                {
                    WriteErrorLog("Unable to detect catalogue executable: " + ex.Message);
                    AutoClose(true);
                    break;
                }

                StandardCatalogueUpdateManager catalogueUpdateManager = new StandardCatalogueUpdateManager(
                    data.CatalogueUpdateInformationUrl,
                    catalogueExecutable, 
                    data.CatalogueUpdateLocation);

                // The downloader class is resolved by name as Dial.Net.<DownloaderClassName> in
                // the Dial.Net assembly; an empty name keeps NetDownloaderType.Default. This
                // Type.GetType overload returns null rather than throwing when the name does not
                // resolve.
                catalogueUpdateManager.DownloaderType = !string.IsNullOrEmpty(data.DownloaderClassName) ?
                    Type.GetType("Dial.Net." + data.DownloaderClassName + ", Dial.Net") :
                    NetDownloaderType.Default;

                // Every manager event is forwarded through Invoke. Invoke runs the handler on the
                // UI thread and blocks the raising thread until it returns, so a request handler
                // can show a MessageBox and call Cancel before the event call returns to the
                // manager. Each lambda captures the sender and args and passes them to the named
                // handler.
                catalogueUpdateManager.Starting += (object sender, EventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_Starting(sender, args)));
                catalogueUpdateManager.Finished += (object sender, FinishEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_Finished(sender, args)));
                catalogueUpdateManager.Aborted += (object sender, AbortEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_Aborted(sender, args)));
                catalogueUpdateManager.Error += (object sender, Dial.Catalogues.Update.ErrorEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_Error(sender, args)));

                catalogueUpdateManager.DownloadRequest += (object sender, RequestEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_DownloadRequest(sender, args)));
                catalogueUpdateManager.DownloadProgressChanged += (object sender, NetDownloaderProgressEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_DownloadProgressChanged(sender, args)));
                catalogueUpdateManager.DownloadFinished += (object sender, DownloadCompletedEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_DownloadFinished(sender, args)));

                catalogueUpdateManager.CatalogueUpdateRequest += (object sender, RequestEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_CatalogueUpdateRequest(sender, args)));
                catalogueUpdateManager.CatalogueClosing += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_CatalogueClosing(sender, args)));
                catalogueUpdateManager.CatalogueClosed += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_CatalogueClosed(sender, args)));

                catalogueUpdateManager.CatalogueSetupStarting += (object sender, SetupEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_CatalogueSetupStarting(sender, args)));
                catalogueUpdateManager.CatalogueSetupProgress += (object sender, SetupEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_CatalogueSetupProgress(sender, args)));
                catalogueUpdateManager.CatalogueSetupFinished += (object sender, SetupEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_CatalogueSetupFinished(sender, args)));

                catalogueUpdateManager.CatalogueStarting += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_CatalogueStarting(sender, args)));
                catalogueUpdateManager.CatalogueStarted += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueUpdateManager_CatalogueStarted(sender, args)));

                _catalogueUpdateManagers.Add(catalogueUpdateManager);

                long databaseTimestamp;
                try
                {
                    // GetDatabaseTimestamp already turns query failures into 0. This catch is
                    // reached only when creating or closing the connection throws.
                    databaseTimestamp = GetDatabaseTimestamp(data.CatalogueDatabaseLocation);
                }
                catch
                {
                    WriteErrorLog("Unable to detect database time-stamp.");
                    AutoClose(true);
                    break;
                }

                // FileInfo only parses the path here; DirectoryName is the folder holding the
                // database file.
                FileInfo dbInfo = new FileInfo(data.CatalogueDatabaseLocation);
                _databasePaths.Add(dbInfo.DirectoryName);

                StandardCatalogueDatabaseUpdateManager databaseUpdateManager = new StandardCatalogueDatabaseUpdateManager(
                    data.CatalogueDatabaseUpdateIndexUrl,
                    catalogueExecutable,
                    data.CatalogueUpdateLocation,
                    data.CatalogueDatabaseLocation,
                    databaseTimestamp);

                // Same reflection lookup as for the catalogue manager, so both managers of an
                // entry use the same downloader type.
                databaseUpdateManager.DownloaderType = !string.IsNullOrEmpty(data.DownloaderClassName) ?
                    Type.GetType("Dial.Net." + data.DownloaderClassName + ", Dial.Net") :
                    NetDownloaderType.Default;

                // Retry count and cleanup flags are copied unchanged from the entry.
                databaseUpdateManager.MaxRetries = data.NumberOfDownloadRetries;
                databaseUpdateManager.DeleteBackups = data.DeleteBackupsAfterUpdate;
                databaseUpdateManager.DeleteDownloadeds = data.DeleteDownloadsAfterUpdate;
                // Only the last entry's database manager gets the restart flag. With 3 entries, i
                // = 2 gives 3 == 2 + 1, while i = 0 and i = 1 give false.
                databaseUpdateManager.IsCatalogueRestartRequired = (_updateData.Count == i + 1);

                databaseUpdateManager.Starting += (object sender, EventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_Starting(sender, args)));
                databaseUpdateManager.Finished += (object sender, FinishEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_Finished(sender, args)));
                databaseUpdateManager.Aborted += (object sender, AbortEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_Aborted(sender, args)));
                databaseUpdateManager.Error += (object sender, Dial.Catalogues.Update.ErrorEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_Error(sender, args)));

                databaseUpdateManager.DownloadIndexInfoFileProgressChanged += (object sender, NetDownloaderProgressEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_DownloadIndexInfoFileProgressChanged(sender, args)));
                databaseUpdateManager.DownloadIndexInfoFileFinished += (object sender, DownloadUpdateIndexFileCompletedEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_DownloadIndexInfoFileFinished(sender, args)));
                
                databaseUpdateManager.ReportRelevantUpdate += (object sender, ReportRelevantUpdateEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_ReportRelevantUpdate(sender, args)));
                
                databaseUpdateManager.DownloadRelevantUpdateRequest += (object sender, RequestEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_DownloadRelevantUpdateRequest(sender, args)));
                databaseUpdateManager.DownloadRelevantUpdateStarting += (object sender, EventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_DownloadRelevantUpdateStarting(sender, args)));
                databaseUpdateManager.DownloadRelevantUpdateFileProgressChanged += (object sender, NetDownloaderProgressEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_DownloadRelevantUpdateFileProgressChanged(sender, args)));
                databaseUpdateManager.DownloadRelevantUpdateFileFinished += (object sender, DownloadUpdateFileCompletedEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_DownloadRelevantUpdateFileFinished(sender, args)));

                databaseUpdateManager.CatalogueDatabaseUpdateRequest += (object sender, RequestEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_CatalogueDatabaseUpdateRequest(sender, args)));
                databaseUpdateManager.CatalogueClosing += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_CatalogueClosing(sender, args)));

                databaseUpdateManager.RalnerenClosingRequest += (object sender, RequestEventArgs args) => Invoke(new Action(() => CatalogueDatabaseUpdateManager_RalnerenClosingRequest(sender, args)));
                databaseUpdateManager.RalnerenClosing += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueDatabaseUpdateManager_RalnerenClosing(sender, args)));

                databaseUpdateManager.CatalogueClosed += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_CatalogueClosed(sender, args)));

                databaseUpdateManager.CatalogueDatabaseUpdateStarting += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_CatalogueDatabaseUpdateStarting(sender, args)));
                databaseUpdateManager.CatalogueStarting += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_CatalogueStarting(sender, args)));
                databaseUpdateManager.CatalogueStarted += (object sender, CatalogueEventArgs args) => Invoke(new Action(() => CatalogueDataUpdateManager_CatalogueStarted(sender, args)));

                _databaseUpdateManagers.Add(databaseUpdateManager);

                // Example: entry delays of 0, 3000 and 1500 give a close delay of 3000 ms.
                _autoCloseDelay = Math.Max(_autoCloseDelay, data.DelayTimeBeforeUpdaterIsClosed);
                // Once one entry has asked for auto-close, later entries cannot turn it off.
                if (!_autoCloseAfterUpdate)
                {
                    _autoCloseAfterUpdate = data.CloseUpdaterAutomatically;
                }

                PermissionTools.SetFolderPermissionIfRequired(dbInfo.DirectoryName);
            }
        }

        /// <summary>
        /// Reads key=value lines from a text file and writes each recognised value into
        /// commandLineArgs through OverwriteSetting. The split drops every '=' and every empty
        /// piece: "url=a=b" gives key "url" and value "ab", and "key=" gives a single piece and is
        /// skipped. A failing line is skipped. A failure opening or reading the file ends
        /// processing silently but keeps changes already made. The array's elements are changed in
        /// place, so the caller sees the new values even though the parameter is not ref.
        /// </summary>
        private static void OverwriteSettingsFromFile(
            string fileName,
            string[] commandLineArgs)
        {
            string key = string.Empty;
            try
            {
                string value;
                using (StreamReader reader =
                    new StreamReader(fileName))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        try
                        {
                            string[] pars =
                                line.Split(
                                    new char[]{ '=' },
                                    StringSplitOptions.RemoveEmptyEntries);

                            value = string.Empty;
                            if (pars.Length > 1)
                            {

                                for (int i = 0; i < pars.Length; i++)
                                {
                                    if (i == 0)
                                    {
                                        key = pars[i];
                                    }
                                    else
                                    {
                                        value += pars[i];
                                    }
                                }

                                OverwriteSetting(key, value, ref commandLineArgs);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps a setting name, compared in lower case, to a fixed position in the argument array
        /// and replaces the element there. Unknown names and positions past the end are ignored.
        /// For example, "DeleteBackups" sets element 11 of a 12-element array, but changes nothing
        /// in an 11-element one. The dictionary is rebuilt on every call.
        /// </summary>
        private static void OverwriteSetting(
            string settingName,
            string value,
            ref string[] commandLineArgs)
        {
            Dictionary<string, int> dictionary =
                new Dictionary<string, int>();

            dictionary.Add("catalogueupdateurl", 5);
            dictionary.Add("databaseupdateurl", 6);
            dictionary.Add("deletedownloads", 10);
            dictionary.Add("deletebackups", 11);
            dictionary.Add("errorlogfilepath", 12);

            if (dictionary.ContainsKey(settingName.ToLower()))
            {
                int index = dictionary[settingName.ToLower()];
                if (index < commandLineArgs.Length)
                {
                    commandLineArgs[index] = value;
                }
            }
        }

        /// <summary>
        /// Returns the Value stored under DBTimestamp in the _DatabaseStatus table of the given OLE
        /// DB database, parsed as a long. It returns 0 when no row or several rows match, when
        /// Value is not a whole number, and when opening or querying fails. The constructor passes
        /// the result to the entry's database manager.
        /// </summary>
        long GetDatabaseTimestamp(string databaseFileName)
        {
            long databaseTimestamp = 0;

            OleDatabaseConnection databaseConnection =
                new OleDatabaseConnection(databaseFileName, string.Empty);

            try
            {
                databaseConnection.Open();

                OleDatabaseCommandParameterCollection
                                <OleDatabaseCommandParameter> parameters =
                    new OleDatabaseCommandParameterCollection
                                <OleDatabaseCommandParameter>();

                // This single parameter supplies the text DBTimestamp for the [PropertyName:]
                // placeholder in the WHERE clause below.
                parameters.Add(
                        new OleDatabaseCommandParameter(
                            "PropertyName:",
                            System.Data.OleDb.OleDbType.VarChar,
                            "DBTimestamp"));

                string commandText =
                    @"SELECT [Value]" +
                    @" FROM [_DatabaseStatus]" +
                    @" WHERE ([_DatabaseStatus].[Property] = [PropertyName:]);";

                using (OleDatabaseCommand command =
                    new OleDatabaseCommand(databaseConnection.Reference, commandText, parameters))
                {
                    DataTable result = (DataTable)command.Execute();
                    // Requiring exactly one row means a duplicated property falls through to 0,
                    // the same as a missing one.
                    if (result.Rows.Count == 1)
                    {
                        databaseTimestamp = long.Parse(result.Rows[0]["Value"].ToString());
                    }
                }
            }
            catch
            {
                databaseTimestamp = 0;
            }
            finally
            {
                // The finally closes the connection after a failed query too. A connection that
                // never opened is already Closed and is skipped.
                if (databaseConnection.State != System.Data.ConnectionState.Closed)
                    databaseConnection.Close();
            }

            return databaseTimestamp;
        }

        /// <summary>
        /// Writes text through TextFileUtilities to the error log named by the current entry, and
        /// does nothing when that name is empty. Every exception is swallowed, including a null
        /// _updateData or an index outside it, so logging never interrupts the update flow.
        /// </summary>
        void WriteErrorLog(string text)
        {
            try
            {
                string errorLogFileName = _updateData[_currentUpdaterIndex].ErrorLogFileName;

                if (!string.IsNullOrEmpty(errorLogFileName))
                {
                    TextFileUtilities.WriteToTextFile(errorLogFileName, text);
                }
            }
            catch { }
        }

        #endregion

        #region CATALOGUE UPDATE ACTION

        /// <summary>
        /// Makes index the current entry and starts its catalogue manager; a null slot closes the
        /// form instead. Exceptions are shown in the report and logged with their stack trace
        /// rather than rethrown. These include a null list after a failed constructor and an index
        /// outside the list.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization " +
                    "is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private void StartCatalogueUpdate(int index)
        {
            try
            {
                _currentUpdaterIndex = index;

                StandardCatalogueUpdateManager manager = _catalogueUpdateManagers[_currentUpdaterIndex];
                if (manager == null)
                {
                    Close();
                    return;
                }

                manager.StartUpdate();
            }
            catch (Exception exception)
            {
                AddStatusMessage(exception.Message);
                WriteErrorLog(exception.Message + "\n" + exception.StackTrace);
            }
        }

        #endregion
        #region DATABASE UPDATE REQUESTS

        /// <summary>
        /// Makes index the current entry and starts its database manager; a null slot goes to
        /// AutoClose. There is no try block here, so an index outside _databaseUpdateManagers
        /// throws into the calling handler.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization " +
                    "is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private void StartDatabaseUpdate(int index)
        {
            _currentUpdaterIndex = index;

            StandardCatalogueDatabaseUpdateManager manager = _databaseUpdateManagers[_currentUpdaterIndex];
            if (manager == null)
            {
                AutoClose();
                return;
            }

            manager.StartUpdate();
        }

        #endregion

        #region CATALOGUE UPDATE EVENTS

        /// <summary>
        /// Runs after the constructor, when the form loads. It pins the minimum size to the current
        /// size, leaving the designer's MaximumSize as the only room to grow, then starts the
        /// catalogue update of entry 0.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization " +
                    "is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private void UpdaterForm_Load(object sender, EventArgs e)
        {
            MinimumSize = Size;
            StartCatalogueUpdate(0);
        }

        /// <summary>
        /// The label and the report show the same start message, built from the current entry's
        /// CatalogueUpdateLabel.
        /// </summary>
        private void CatalogueUpdateManager_Starting(object sender, EventArgs e)
        {
            string statusMessage = string.Format(
                Resources.StatusStartingUpdate,
                _updateData[_currentUpdaterIndex].CatalogueUpdateLabel);

            AddStatusMessage(statusMessage);

            label1.Text = statusMessage;
        }

        /// <summary>
        /// A newline is added before the message only when the report already has text, so the
        /// first line is not blank. Passing string.Empty therefore adds one empty line, which the
        /// database chain uses to separate entries.
        /// </summary>
        private void AddStatusMessage(string message)
        {
            textBoxReport.AppendText(string.IsNullOrEmpty(textBoxReport.Text) ? string.Empty : Environment.NewLine);
            textBoxReport.AppendText(message);
        }

        /// <summary>
        /// Ends the catalogue phase. On Succeeded it starts the database chain at entry 0. Any
        /// other status goes straight to AutoClose, and no database is touched.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization " +
                "is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private void CatalogueUpdateManager_Finished(object sender, FinishEventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;

            label1.Text = e.Message;
            AddStatusMessage(e.Message);

            if (e.Status == FinishStatus.Succeeded)
            {
                StartDatabaseUpdate(0);
            }
            else
            {
                AutoClose();
            }
        }

        /// <summary>
        /// A catalogue abort stops the whole run. It reports, logs and calls AutoClose, and no
        /// database update is started.
        /// </summary>
        private void CatalogueUpdateManager_Aborted(object sender, AbortEventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;

            label1.Text = e.Message;
            AddStatusMessage(string.Format(Resources.StatusUpdateAborted, _updateData[_currentUpdaterIndex].CatalogueUpdateLabel));
            AddStatusMessage(e.Message);
            WriteErrorLog("Catalogue update aborted: " + e.Message);

            AutoClose();
        }

        /// <summary>
        /// Reports and logs the error only; it does not cancel, advance or close anything.
        /// </summary>
        private void CatalogueUpdateManager_Error(object sender, Dial.Catalogues.Update.ErrorEventArgs e)
        {
            label1.Text = Resources.LabelError + e.Message;
            AddStatusMessage(Resources.StatusErrorOccured);
            AddStatusMessage(e.Message);
            WriteErrorLog(e.Message);

            // Optional can carry the underlying exception, whose message is logged as a second
            // entry.
            if (e.Optional is Exception)
            {
                WriteErrorLog(((Exception)e.Optional).Message);
            }
        }

        private void CatalogueUpdateManager_DownloadRequest(object sender, RequestEventArgs e)
        {
            // When SuppressUserRequestMessages is true, the && short-circuits: no box is shown and
            // the download goes ahead. The same pattern applies to the other request handlers,
            // except the Ralneren one.
            if (!_updateData[_currentUpdaterIndex].SuppressUserRequestMessages &&
                MessageBox.Show(
                    Resources.MessageBoxNewVersionAvailableContent,
                    Resources.MessageBoxNewVersionAvailableTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information) == DialogResult.No)
            {
                _catalogueUpdateManagers[_currentUpdaterIndex].Cancel();
            }
        }

        /// <summary>
        /// ProgressPercentage goes straight into Value. That fits the default 0–100 range of
        /// ProgressBar, and a value outside that range throws ArgumentOutOfRangeException.
        /// </summary>
        private void CatalogueUpdateManager_DownloadProgressChanged(object sender, NetDownloaderProgressEventArgs e)
        {
            progressBar1.Style = ProgressBarStyle.Continuous;
            progressBar1.Value = e.ProgressPercentage;

            label1.Text = string.Format(
                Resources.LabelDownloadingProgress,
                TextFileUtilities.ConvertFileSize(e.BytesReceived),
                TextFileUtilities.ConvertFileSize(e.TotalBytesToReceive));
        }

        /// <summary>
        /// The downloaded-successfully status line is added whatever the outcome. The Error of the
        /// inner completed-download args only decides what goes to the log.
        /// </summary>
        private void CatalogueUpdateManager_DownloadFinished(object sender, DownloadCompletedEventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;

            label1.Text = string.Empty;
            AddStatusMessage(Resources.StatusUpdateDownloadedSuccesfully);

            if (e.DownloadCompletedArgs.Error != null)
            {
                WriteErrorLog("Catalogue download complete with errors.");

                if (e.Optional is Exception)
                {
                    WriteErrorLog(((Exception)e.Optional).Message);
                }
            }
        }

        /// <summary>
        /// When the prompt is suppressed, installation goes ahead without asking. Otherwise the
        /// question shows the catalogue update path, a backslash and a line break, then the file
        /// name from e.Optional. This handler casts e.Optional to
        /// CatalogueUpdateReleaseInformation.
        /// </summary>
        private void CatalogueUpdateManager_CatalogueUpdateRequest(object sender, RequestEventArgs e)
        {
            if (!_updateData[_currentUpdaterIndex].SuppressUserRequestMessages)
            {
                string updatePath = _catalogueUpdateManagers[_currentUpdaterIndex].CatalogueUpdatePath;
                if (MessageBox.Show(
                    string.Format(
                        Resources.MessageBoxSetupDownloadedContent,
                        updatePath + "\\\n" + ((CatalogueUpdateReleaseInformation)e.Optional).FileName),
                    Resources.MessageBoxSetupDownloadedTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information) == DialogResult.No)
                {
                    AddStatusMessage(Resources.StatusInstallationCancelled);
                    _catalogueUpdateManagers[_currentUpdaterIndex].Cancel();
                }
            }
        }

        /// <summary>
        /// The closing message is reported only while a process with the executable's name is
        /// running. GetProcessesByName expects that name without its extension.
        /// </summary>
        private void CatalogueUpdateManager_CatalogueClosing(object sender, CatalogueEventArgs e)
        {
            if (System.Diagnostics.Process.GetProcessesByName(
                Path.GetFileNameWithoutExtension(_catalogueUpdateManagers[_currentUpdaterIndex].CatalogueExecutable.ExecutableFileName)).Length
                != 0)
            {
                AddStatusMessage(e.Message);
            }
        }

        private void CatalogueUpdateManager_CatalogueClosed(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);

            label1.Text = e.Message;
        }

        /// <summary>
        /// Marquee style shows an indeterminate animation while setup runs.
        /// CatalogueUpdateManager_CatalogueSetupFinished switches the bar back to Continuous.
        /// </summary>
        private void CatalogueUpdateManager_CatalogueSetupStarting(object sender, SetupEventArgs e)
        {
            AddStatusMessage(Resources.StatusSetupStarted);
            label1.Text = e.Message;

            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.MarqueeAnimationSpeed = 25;
        }

        /// <summary>
        /// Setup progress updates only the label, so the report gets one line for the start and one
        /// for the end of setup.
        /// </summary>
        private void CatalogueUpdateManager_CatalogueSetupProgress(object sender, SetupEventArgs e)
        {
            label1.Text = e.Message;
        }

        private void CatalogueUpdateManager_CatalogueSetupFinished(object sender, SetupEventArgs e)
        {
            AddStatusMessage(Resources.StatusCatalogueUpdated);
            label1.Text = e.Message;

            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;
        }

        private void CatalogueUpdateManager_CatalogueStarting(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);
            label1.Text = e.Message;
        }

        private void CatalogueUpdateManager_CatalogueStarted(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);
            label1.Text = e.Message;
        }

        #endregion

        #region DATABASE UPDATE EVENTS

        /// <summary>
        /// Resets the bar for the index-file download and names the current entry in the report.
        /// </summary>
        private void CatalogueDataUpdateManager_Starting(object sender, EventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;

            label1.Text = Resources.LabelStartingDownloadingDataUpdateIndex;

            AddStatusMessage(
                string.Format(
                    Resources.StatusStartingDatabaseUpdate,
                    _updateData[_currentUpdaterIndex].CatalogueUpdateLabel));
        }

        /// <summary>
        /// Moves the chain to the next entry. The pre-increment compares the next index with the
        /// catalogue manager count. With 2 entries, finishing entry 0 makes the index 1 and starts
        /// it. Finishing entry 1 makes it 2, which fails the test and is decremented back to 1.
        /// That keeps later lookups in WriteErrorLog and the handlers in range before AutoClose.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization " +
                "is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private void CatalogueDataUpdateManager_Finished(object sender, FinishEventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;

            label1.Text = string.Empty;
            AddStatusMessage(e.Message);

            if (_catalogueUpdateManagers.Count > ++_currentUpdaterIndex)
            {
                AddStatusMessage(string.Empty);
                StartDatabaseUpdate(_currentUpdaterIndex);
            }
            else
            {
                _currentUpdaterIndex--;
                AutoClose();
            }
        }

        /// <summary>
        /// An aborted database update does not stop the run. The same advance-or-close step as
        /// CatalogueDataUpdateManager_Finished moves on to the next entry, and only the label shows
        /// the abort message.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization " +
                    "is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private void CatalogueDataUpdateManager_Aborted(object sender, AbortEventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;

            label1.Text = e.Message;

            if (_catalogueUpdateManagers.Count > ++_currentUpdaterIndex)
            {
                AddStatusMessage(string.Empty);
                StartDatabaseUpdate(_currentUpdaterIndex);
            }
            else
            {
                _currentUpdaterIndex--;
                AutoClose();
            }
        }

        /// <summary>
        /// Always writes to the report. It writes to the log only when Optional holds an exception,
        /// as a block opened by a "---" line.
        /// </summary>
        private void CatalogueDataUpdateManager_Error(object sender, Dial.Catalogues.Update.ErrorEventArgs e)
        {
            AddStatusMessage(e.Message);

            if (e.Optional is Exception)
            {
                WriteErrorLog("---");
                WriteErrorLog("Error during data update: " + ((Exception)e.Optional).Message);
                WriteErrorLog("Status message: " + e.Message);
            }
        }

        /// <summary>
        /// Same percentage and size display as the catalogue download, but for the update index
        /// file.
        /// </summary>
        private void CatalogueDataUpdateManager_DownloadIndexInfoFileProgressChanged(object sender, NetDownloaderProgressEventArgs e)
        {
            progressBar1.Style = ProgressBarStyle.Continuous;
            progressBar1.Value = e.ProgressPercentage;

            string text = string.Format(Resources.LabelDownloadingDataIndexProgress, TextFileUtilities.ConvertFileSize(e.BytesReceived), TextFileUtilities.ConvertFileSize(e.TotalBytesToReceive));
            label1.Text = text;
        }

        private void CatalogueDataUpdateManager_DownloadIndexInfoFileFinished(object sender, DownloadUpdateIndexFileCompletedEventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;

            label1.Text = string.Empty;
        }

        private void CatalogueDataUpdateManager_ReportRelevantUpdate(object sender, ReportRelevantUpdateEventArgs e)
        {
            AddStatusMessage(Resources.StatusDatabaseAvailable);
        }

        /// <summary>
        /// Asks before downloading the database update unless prompts are suppressed. A No cancels
        /// the manager and calls CleanUp on it.
        /// </summary>
        private void CatalogueDataUpdateManager_DownloadRelevantUpdateRequest(object sender, RequestEventArgs e)
        {
            if (!_updateData[_currentUpdaterIndex].SuppressUserRequestMessages &&
                MessageBox.Show(
                    Resources.MessageBoxUpdateAvailableContent,
                    Resources.MessageBoxUpdateAvailableTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information) == DialogResult.No)
            {
                AddStatusMessage(
                    string.Format(
                        Resources.StatusDatabaseUpdateCancelled,
                        _updateData[_currentUpdaterIndex].CatalogueUpdateLabel));

                _databaseUpdateManagers[_currentUpdaterIndex].Cancel();
                _databaseUpdateManagers[_currentUpdaterIndex].CleanUp();
            }

            // The entry's database folder permissions are set again in every case, including after
            // a No.
            PermissionTools.SetFolderPermissionIfRequired(_databasePaths[_currentUpdaterIndex]);
        }

        private void CatalogueDataUpdateManager_DownloadRelevantUpdateStarting(object sender, EventArgs e)
        {
            progressBar1.Value = 0;
        }

        /// <summary>
        /// e.Optional is cast to CatalogueDatabaseUpdateFileInformation, and the label uses the
        /// last segment of its DownloadUrl as the file name.
        /// </summary>
        private void CatalogueDataUpdateManager_DownloadRelevantUpdateFileProgressChanged(object sender, NetDownloaderProgressEventArgs e)
        {
            progressBar1.Style = ProgressBarStyle.Continuous;
            progressBar1.Value = e.ProgressPercentage;

            string text = string.Format(Resources.LabelDownloadingFileProgress, Path.GetFileName(((CatalogueDatabaseUpdateFileInformation)e.Optional).DownloadUrl), TextFileUtilities.ConvertFileSize(e.BytesReceived), TextFileUtilities.ConvertFileSize(e.TotalBytesToReceive));
            label1.Text = text;
        }

        private void CatalogueDataUpdateManager_DownloadRelevantUpdateFileFinished(object sender, DownloadUpdateFileCompletedEventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Style = ProgressBarStyle.Continuous;

            label1.Text = Resources.LabelDownloadFinished;
        }

        /// <summary>
        /// Reports that downloads are complete, then asks before installing them unless prompts are
        /// suppressed. A No cancels the manager and calls AutoClose.
        /// </summary>
        private void CatalogueDataUpdateManager_CatalogueDatabaseUpdateRequest(object sender, RequestEventArgs e)
        {
            AddStatusMessage(Resources.StatusUpdareDownloadsComplete);

            if (!_updateData[_currentUpdaterIndex].SuppressUserRequestMessages &&
                MessageBox.Show(
                    Resources.MessageBoxUpdaterReadyToUpdateDatabaseContent,
                    Resources.MessageBoxUpdaterReadyToUpdateDatabaseTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information) == DialogResult.No)
            {
                AddStatusMessage(Resources.StatusDatabaseInstallationCancelled);

                _databaseUpdateManagers[_currentUpdaterIndex].Cancel();
                AutoClose();
            }
        }

        /// <summary>
        /// Writes the request to the report before asking. A No cancels this entry's database
        /// manager and calls AutoClose.
        /// </summary>
        private void CatalogueDatabaseUpdateManager_RalnerenClosingRequest(object sender, RequestEventArgs e)
        {
            AddStatusMessage(Resources.MessageRequestToCloseRalneren);

            if (MessageBox.Show(
                    Resources.MessageBoxCloseRalnerenContent,
                    Resources.MessageBoxCloseRalnerenTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information) == DialogResult.No)
            {
                AddStatusMessage(Resources.StatusRalnerenClosingRequestCancelled);

                _databaseUpdateManagers[_currentUpdaterIndex].Cancel();
                AutoClose();
            }
        }

        /// <summary>
        /// Like the database handlers after it, shows the manager's own message in both the report
        /// and the label.
        /// </summary>
        private void CatalogueDataUpdateManager_CatalogueClosing(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);

            label1.Text = e.Message;
        }

        private void CatalogueDatabaseUpdateManager_RalnerenClosing(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);

            label1.Text = e.Message;
        }

        private void CatalogueDataUpdateManager_CatalogueClosed(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);

            label1.Text = e.Message;
        }

        private void CatalogueDataUpdateManager_CatalogueDatabaseUpdateStarting(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);

            label1.Text = e.Message;
        }

        private void CatalogueDataUpdateManager_CatalogueStarting(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);

            label1.Text = e.Message;
        }

        private void CatalogueDataUpdateManager_CatalogueStarted(object sender, CatalogueEventArgs e)
        {
            AddStatusMessage(e.Message);

            label1.Text = e.Message;
        }

        #endregion EVENTS

        #region AUTO CLOSE

        /// <summary>
        /// Non-forced close: it acts only when some entry enabled CloseUpdaterAutomatically.
        /// </summary>
        private void AutoClose()
        {
            AutoClose(false);
        }

        /// <summary>
        /// Update repaints the form so the latest status lines are visible before the wait or the
        /// exit. With auto-close off and no force, the window stays open for the user. A positive
        /// delay starts the timer, whose Interval is in milliseconds, so 2000 keeps the report on
        /// screen for two seconds. A delay of 0 exits at once.
        /// </summary>
        private void AutoClose(bool forceClose)
        {
            Update();
            if (_autoCloseAfterUpdate || forceClose)
            {
                if (_autoCloseDelay > 0)
                {
                    timerCloseDelay.Interval = _autoCloseDelay;
                    // Each call subscribes the Tick handler again, so several AutoClose calls
                    // leave several handlers, each of which only calls Application.Exit.
                    timerCloseDelay.Tick += timerCloseDelay_Tick;
                    timerCloseDelay.Enabled = true;
                    timerCloseDelay.Start();
                }
                else
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// The first tick exits the application, so the timer never fires a second round.
        /// </summary>
        private void timerCloseDelay_Tick(object sender, EventArgs e)
        {
            Application.Exit();
        }

        #endregion

        #region DISPOSE

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds timerCloseDelay, so this releases the timer along with the form.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region DESIGN

        /// <summary>
        /// Creates the controls and lays them out at fixed pixel positions with AutoScaleMode.None.
        /// It hooks Load to UpdaterForm_Load and creates the close timer inside components. The
        /// anchors let the report grow with the window, while the bar and label stay on the bottom
        /// edge and the picture stays top right.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization " +
                    "is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdaterForm));
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textBoxReport = new System.Windows.Forms.TextBox();
            this.timerCloseDelay = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 108);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Status:";
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(12, 82);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(497, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = Resources.Download;
            this.pictureBox1.Location = new System.Drawing.Point(444, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(65, 64);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // textBoxReport
            // 
            this.textBoxReport.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxReport.Location = new System.Drawing.Point(12, 12);
            this.textBoxReport.Multiline = true;
            this.textBoxReport.Name = "textBoxReport";
            this.textBoxReport.ReadOnly = true;
            this.textBoxReport.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxReport.Size = new System.Drawing.Size(426, 64);
            this.textBoxReport.TabIndex = 3;
            // 
            // UpdaterForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(520, 130);
            this.Controls.Add(this.textBoxReport);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(536, 400);
            this.MinimumSize = new System.Drawing.Size(536, 168);
            this.Name = "UpdaterForm";
            this.Text = "Catalogue updater";
            this.Load += new System.EventHandler(this.UpdaterForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
