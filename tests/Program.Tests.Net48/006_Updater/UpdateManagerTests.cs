using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Dial.Catalogues.Update;
using Dial.Catalogues.UpdateDetection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Program.Tests.Net48.Updater
{
    /// <summary>
    /// The update server is a folder reached through file:// URLs.
    /// </summary>
    public class UpdateManagerTests : TestFolder
    {
        private readonly string _server;
        private readonly string _database;
        private readonly CatalogueExecutableInformation _catalogue;

        public UpdateManagerTests()
        {
            _server = Directory.CreateDirectory(Path.Combine(Folder, "server")).FullName;
            _database = Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "catalogue")).FullName, "Catalogue.dxb");
            File.WriteAllText(_database, "old");
            _catalogue = new CatalogueExecutableInformation(typeof(UpdateManagerTests).Assembly.Location, string.Empty);
        }

        private string Url(string fileName) => new Uri(Path.Combine(_server, fileName)).AbsoluteUri;

        /// <summary>
        /// Zips and index entries are written in the order given, for example 50, 200, 150, 100, so
        /// any sorting or filtering seen in the tests is done by the manager.
        /// </summary>
        private string WriteIndex(params long[] timestamps)
        {
            foreach (var timestamp in timestamps)
            {
                using var archive = ZipFile.Open(Path.Combine(_server, $"Update{timestamp}.zip"), ZipArchiveMode.Create);
                using var writer = new StreamWriter(archive.CreateEntry("Catalogue.dxb").Open());
                writer.Write("new " + timestamp);
            }
            CatalogueDatabaseUpdateFileInformation.SaveIndex(
                timestamps.Select(timestamp => new CatalogueDatabaseUpdateFileInformation { Timestamp = timestamp, DownloadUrl = Url($"Update{timestamp}.zip") }),
                Path.Combine(_server, "Index.bin"));
            return Url("Index.bin");
        }

        private StandardCatalogueDatabaseUpdateManager DatabaseManager(long databaseTimestamp, params long[] timestamps)
        {
            // Downloads go to catalogue/Update next to the database. databaseTimestamp is the
            // database's current version, which is compared with every index entry.
            return new StandardCatalogueDatabaseUpdateManager(WriteIndex(timestamps), _catalogue, Path.Combine(Folder, "catalogue", "Update"), _database, databaseTimestamp);
        }

        /// <summary>
        /// Runs the update to its end and returns the finish status, or null when it was aborted.
        /// </summary>
        private static FinishStatus? Run(CatalogueUpdateManagerBase manager)
        {
            FinishStatus? status = null;
            using var done = new ManualResetEvent(false);
            // Finished stores the status before setting the event, so it is set by the time
            // WaitOne returns. Aborted only sets the event, which leaves the status null.
            manager.Finished += (_, e) => { status = e.Status; done.Set(); };
            manager.Aborted += (_, _) => done.Set();
            manager.StartUpdate();
            // The 30-second bound turns a hung update into a failed assertion instead of a stuck
            // test run.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            return status;
        }

        [Fact]
        public void OnlyUpdatesNewerThanTheDatabaseAreOfferedOldestFirst()
        {
            // With the database at 100 and an index of 50, 200, 150, 100, the entries 50 and 100
            // are not newer. That leaves 150 and 200, which are offered oldest first.
            var manager = DatabaseManager(100, 50, 200, 150, 100);
            IList<CatalogueDatabaseUpdateFileInformation> offered = null;
            manager.ReportRelevantUpdate += (_, e) => offered = e.RelevantUpdates;
            // Cancelling and cleaning up from the download request ends the run through Aborted
            // before anything is downloaded or applied.
            manager.DownloadRelevantUpdateRequest += (_, _) => { manager.Cancel(); manager.CleanUp(); };

            Assert.Null(Run(manager));

            Assert.Equal(new long[] { 150, 200 }, offered.Select(update => update.Timestamp));
            Assert.Empty(Directory.GetFiles(Path.Combine(Folder, "catalogue", "Update")));
            Assert.Equal("old", File.ReadAllText(_database));
        }

        [Fact]
        public void UpToDateDatabaseFinishesWithoutDownloads()
        {
            var manager = DatabaseManager(200, 50, 200);
            var requested = false;
            manager.DownloadRelevantUpdateRequest += (_, _) => requested = true;

            Assert.Equal(FinishStatus.Succeeded, Run(manager));

            Assert.False(requested);
            Assert.Empty(Directory.GetFiles(Path.Combine(Folder, "catalogue", "Update")));
        }

        [Fact]
        public void UpdatesAreAppliedInOrderAndTheReplacedFileIsBackedUp()
        {
            // From database 100 with an index of 300 and 200, both updates apply, 200 and then
            // 300, so the database ends up holding "new 300".
            var manager = DatabaseManager(100, 300, 200);
            // With DeleteDownloadeds set, the Update folder holds no files afterwards. The
            // replaced "old" file sits in its Backup subfolder, which GetFiles does not list.
            manager.DeleteDownloadeds = true;

            Assert.Equal(FinishStatus.Succeeded, Run(manager));

            Assert.Equal("new 300", File.ReadAllText(_database));
            Assert.Equal("old", File.ReadAllText(Path.Combine(Folder, "catalogue", "Update", "Backup", "Catalogue.dxb")));
            Assert.Empty(Directory.GetFiles(Path.Combine(Folder, "catalogue", "Update")));
        }

        [Fact]
        public void MissingUpdateFailsAndLeavesTheDatabase()
        {
            var manager = DatabaseManager(100, 200);
            File.Delete(Path.Combine(_server, "Update200.zip"));
            // A single retry keeps the failing download short.
            manager.MaxRetries = 1;
            string error = null;
            manager.Error += (_, e) => error = e.Message;

            Assert.Equal(FinishStatus.Failed, Run(manager));

            // The Error message names the missing zip, and the database is left unchanged.
            Assert.Contains("Update200.zip", error);
            Assert.Equal("old", File.ReadAllText(_database));
        }

        [Fact]
        public void NewerCatalogueVersionIsOfferedAndDecliningAborts()
        {
            // Writes the release information the manager reads from Info.bin, with a high version
            // number.
            new CatalogueUpdateReleaseInformation { Version = "99.0", DownloadUrl = Url("Setup.exe") }.Save(Path.Combine(_server, "Info.bin"));
            var manager = new StandardCatalogueUpdateManager(Url("Info.bin"), _catalogue, Path.Combine(Folder, "catalogue", "Update"));
            CatalogueUpdateReleaseInformation offered = null;
            // The offered release arrives in Optional, and cancelling inside the handler declines
            // it, so the run ends aborted.
            manager.DownloadRequest += (_, e) => { offered = (CatalogueUpdateReleaseInformation)e.Optional; manager.Cancel(); };

            Assert.Null(Run(manager));

            // FileName matches the last part of the download URL.
            Assert.Equal("Setup.exe", offered.FileName);
        }

        /// <summary>
        /// Hands the detector a fixed database timestamp through IDatabaseMetadataReader.
        /// </summary>
        private sealed class Timestamp(long value) : IDatabaseMetadataReader
        {
            public long GetTimestamp() => value;
        }

        [Theory]
        [InlineData(100, true)]
        [InlineData(200, false)]
        public void DetectorReportsAnUpdateNewerThanTheDatabase(long databaseTimestamp, bool expected)
        {
            new CatalogueUpdateReleaseInformation { Version = "1.0", DownloadUrl = Url("Setup.exe") }.Save(Path.Combine(_server, "Info.bin"));
            // The index holds 50 and 200. A database at 100 sees 200 as newer, while a database at
            // 200 sees nothing newer.
            var detector = new UriBasedUpdateDetector(WriteIndex(50, 200), Url("Info.bin"), new Timestamp(databaseTimestamp), "1.0.0+build", NullLogger.Instance);
            bool? result = null;
            // The assertion right after CheckForDatabaseUpdate relies on this event being raised
            // before that call returns. Otherwise result stays null and the test fails.
            detector.IsUpdateAvailable += available => result = available;

            detector.CheckForDatabaseUpdate();

            Assert.Equal(expected, result);
        }
    }
}
