/*
 * Runs a catalogue database update as one straight sequence in Update: download the index, select
 * the updates newer than the given timestamp, ask for consent through request events, download
 * every archive, close the catalogue and the design program, then unpack. Each stage raises its
 * events before the next starts. A cancelled download or a refused request ends with Abort, and a
 * download error ends with Fail. Nothing in the database folder changes before Apply, the only
 * step that writes database files and the one that restores them when unpacking fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using Dial.Net;

namespace Dial.Catalogues.Update
{
    /// <summary>
    /// Updates a catalogue database: reads the update index on the server, downloads the updates
    /// newer than the database's timestamp, closes the programs that use the database and
    /// unpacks the updates, oldest first, into the database folder, keeping a backup of the files
    /// they replace.
    /// </summary>
    public class StandardCatalogueDatabaseUpdateManager : CatalogueUpdateManagerBase
    {
        /// <summary>
        /// The design program, which keeps the catalogue database open while it runs.
        /// </summary>
        const string RalnerenProcessName = "Ralneren";

        readonly string _catalogueDatabaseUpdateIndexUrl;
        readonly string _catalogueDatabaseLocation;
        /// <summary>
        /// Only updates that SelectNewerThan rates newer than this value are downloaded.
        /// </summary>
        readonly long _databaseTimestamp;

        public StandardCatalogueDatabaseUpdateManager(string catalogueDatabaseUpdateIndexUrl, CatalogueExecutableInformation catalogueExecutable, string catalogueUpdatePath, string catalogueDatabaseLocation, long databaseTimestamp)
            : base(catalogueExecutable, catalogueUpdatePath)
        {
            _catalogueDatabaseUpdateIndexUrl = catalogueDatabaseUpdateIndexUrl;
            _catalogueDatabaseLocation = catalogueDatabaseLocation;
            _databaseTimestamp = databaseTimestamp;
        }

        public event EventHandler<NetDownloaderProgressEventArgs> DownloadIndexInfoFileProgressChanged;
        public event EventHandler<DownloadUpdateIndexFileCompletedEventArgs> DownloadIndexInfoFileFinished;
        public event EventHandler<ReportRelevantUpdateEventArgs> ReportRelevantUpdate;
        public event EventHandler<RequestEventArgs> DownloadRelevantUpdateRequest;
        public event EventHandler<EventArgs> DownloadRelevantUpdateStarting;
        public event EventHandler<NetDownloaderProgressEventArgs> DownloadRelevantUpdateFileProgressChanged;
        public event EventHandler<DownloadUpdateFileCompletedEventArgs> DownloadRelevantUpdateFileFinished;
        public event EventHandler<RequestEventArgs> CatalogueDatabaseUpdateRequest;
        public event EventHandler<RequestEventArgs> RalnerenClosingRequest;
        public event EventHandler<CatalogueEventArgs> RalnerenClosing;
        public event EventHandler<CatalogueEventArgs> CatalogueDatabaseUpdateStarting;

        public bool DeleteBackups { get; set; }

        public bool DeleteDownloadeds { get; set; }

        /// <summary>
        /// Starts the catalogue after an applied update.
        /// </summary>
        public bool IsCatalogueRestartRequired { get; set; }

        protected override void Update()
        {
            string indexFileName;
            // The index is downloaded without update information (null); the out parameter
            // receives the local file that LoadIndex reads below.
            AsyncCompletedEventArgs result = Download(_catalogueDatabaseUpdateIndexUrl, null, DownloadIndexInfoFileProgressChanged, out indexFileName);
            // Raised before the result is checked, so listeners also hear about cancelled and
            // failed index downloads.
            DownloadIndexInfoFileFinished?.Invoke(this, new DownloadUpdateIndexFileCompletedEventArgs(result, result.Error));
            if (result.Cancelled) { Abort("The database update was cancelled."); return; }
            if (result.Error != null) { Fail("The database update index could not be downloaded: " + result.Error.Message, result.Error); return; }

            IList<CatalogueDatabaseUpdateFileInformation> updates = CatalogueDatabaseUpdateFileInformation.SelectNewerThan(
                CatalogueDatabaseUpdateFileInformation.LoadIndex(indexFileName), _databaseTimestamp);
            // With nothing to apply, downloaded files are cleaned up whatever DeleteDownloadeds
            // says.
            if (updates.Count == 0)
            {
                CleanUp();
                Finish("The database is up to date.");
                return;
            }

            ReportRelevantUpdate?.Invoke(this, new ReportRelevantUpdateEventArgs(updates));
            // A refusal here stops the run before any archive is downloaded.
            if (!Request(DownloadRelevantUpdateRequest, updates)) { Abort("The database update was cancelled."); return; }

            DownloadRelevantUpdateStarting?.Invoke(this, EventArgs.Empty);
            List<string> updateFileNames = new List<string>();
            // Archives are downloaded in the order SelectNewerThan returned them; the first
            // cancellation or error ends the run, and archives already downloaded are not applied.
            foreach (CatalogueDatabaseUpdateFileInformation update in updates)
            {
                string updateFileName;
                result = Download(update.DownloadUrl, update, DownloadRelevantUpdateFileProgressChanged, out updateFileName);
                DownloadRelevantUpdateFileFinished?.Invoke(this, new DownloadUpdateFileCompletedEventArgs(result, update));
                if (result.Cancelled) { Abort("The database update was cancelled."); return; }
                if (result.Error != null) { Fail("The update " + update.FileName + " could not be downloaded: " + result.Error.Message, result.Error); return; }
                updateFileNames.Add(updateFileName);
            }

            // The second consent is asked only once every archive is on disk, before anything is
            // closed.
            if (!Request(CatalogueDatabaseUpdateRequest, updates)) { Abort("The database update was cancelled."); return; }

            // The catalogue is closed before its database is touched; a later refusal to close the
            // design program aborts with the catalogue already closed.
            CloseCatalogue();
            if (ProcessTools.IsRunning(RalnerenProcessName))
            {
                if (!Request(RalnerenClosingRequest, null)) { Abort("The database update was cancelled."); return; }
                Raise(RalnerenClosing, "Closing the design program ...");
                ProcessTools.Close(RalnerenProcessName);
            }

            Raise(CatalogueDatabaseUpdateStarting, "Updating the database ...");
            // Apply rethrows on failure, so cleanup, the restart and Finish are skipped and the
            // exception leaves Update.
            Apply(updateFileNames);
            if (DeleteDownloadeds) CleanUp();

            // The catalogue is started only when a restart was requested and it is not running
            // already.
            if (IsCatalogueRestartRequired && !CatalogueExecutable.IsRunning) StartCatalogue();
            // Reports the timestamp of the last list entry, which is the newest when the list is
            // oldest first, the order Apply uses.
            Finish("The database was updated to " + updates[updates.Count - 1].Timestamp + ".");
        }

        /// <summary>
        /// Unpacks the archives in turn into the database folder. The files they replace are
        /// copied to the Backup folder first; after a failure they are put back and the files the
        /// update added are removed.
        /// </summary>
        void Apply(IList<string> updateFileNames)
        {
            // Entry paths are placed relative to the folder of the database file: a location of
            // D:\Data\cat.db and an entry img/a.png give D:\Data\img\a.png.
            string databaseFolder = Path.GetDirectoryName(Path.GetFullPath(_catalogueDatabaseLocation));
            string backupFolder = Path.Combine(CatalogueUpdatePath, "Backup");
            // Keys ignore case, so two spellings of the same target path count as one file.
            Dictionary<string, string> backups = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> added = new List<string>();
            try
            {
                foreach (string updateFileName in updateFileNames)
                {
                    using (ZipArchive archive = ZipFile.OpenRead(updateFileName))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // Entries with an empty Name are folder entries, whose full names end
                            // in '/'; they are skipped, and the folders are created below as files
                            // need them.
                            if (entry.Name.Length == 0) continue;

                            string target = Path.Combine(databaseFolder, entry.FullName);
                            // Only the first time a target is seen is recorded, so a file changed
                            // by two archives is backed up as it was before the whole run, and a
                            // file the first archive added stays in the added list.
                            if (!backups.ContainsKey(target) && !added.Contains(target))
                            {
                                if (File.Exists(target))
                                {
                                    // Mirrors the entry's relative path under the Backup folder;
                                    // copying with overwrite replaces any backup a previous run
                                    // left there.
                                    string backup = Path.Combine(backupFolder, entry.FullName);
                                    Directory.CreateDirectory(Path.GetDirectoryName(backup));
                                    File.Copy(target, backup, true);
                                    backups.Add(target, backup);
                                }
                                else
                                {
                                    added.Add(target);
                                }
                            }

                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            // Overwrites the existing file, which was already backed up above or
                            // recorded as added.
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
            }
            catch
            {
                // Puts back every backed-up file, deletes the files the run added, and rethrows
                // the original exception; the Backup folder is kept.
                foreach (KeyValuePair<string, string> backup in backups) File.Copy(backup.Value, backup.Key, true);
                foreach (string target in added) if (File.Exists(target)) File.Delete(target);
                throw;
            }

            // Backups are deleted only after every archive was unpacked and only when
            // DeleteBackups is set.
            if (DeleteBackups && Directory.Exists(backupFolder)) Directory.Delete(backupFolder, true);
        }
    }
}
