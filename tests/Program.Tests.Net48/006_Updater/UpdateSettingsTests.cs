/*
 * Tests the two ways the updater reads its settings. Build writes an XML settings file through
 * UpdateXmlBuilder, with shared catalogue settings and two database entries. XmlUpdateDataParser
 * then turns that file into one entry per database, each repeating the shared values. One test
 * patches attributes into the UpdateSettings element to override defaults, and another checks that
 * a missing catalogue URL throws and is written to the error log. CommandLineDataParser is checked
 * argument by argument, by position, and must reject a line that is too short.
 */
extern alias Updater;

using System;
using System.IO;
using Dial.Catalogues.Updater.Xml;
using Updater::Dial.Catalogues.Updater.Data;
using Xunit;

namespace Program.Tests.Net48.Updater
{
    public class UpdateSettingsTests : TestFolder
    {
        /// <summary>
        /// Only the catalogue update URL varies between callers, so passing an empty string
        /// exercises the rejection path.
        /// </summary>
        private string Build(string catalogueUpdateInformationUrl)
        {
            var fileName = Path.Combine(Folder, "UpdateInfo.xml");
            // The startup arguments contain quotes, to check that they survive XML writing and
            // parsing unchanged.
            new UpdateXmlBuilder(new UpdateInformation
            {
                CatalogueExecutablePath = "/opt/catalogue/Catalogue.exe",
                CatalogueStartupArguments = "app.exe \"7\"",
                CatalogueUpdateInformationUrl = catalogueUpdateInformationUrl,
                ErrorLogPath = Path.Combine(Folder, "logs", "Error.log"),
                DatabaseUpdateInformation = new[]
                {
                    new DatabaseUpdateInformation { CatalogueDatabaseUpdateIndexUrl = "http://127.0.0.1/a/Index.bin", DatabasePath = "/data/a/Catalogue.dxb", UpdateLabel = "A", UpdateFolderPath = "/data/a/Update" },
                    new DatabaseUpdateInformation { CatalogueDatabaseUpdateIndexUrl = "http://127.0.0.1/b/Index.bin", DatabasePath = "/data/b/Catalogue.dxb", UpdateLabel = "B", UpdateFolderPath = "/data/b/Update" },
                },
            }).Create(fileName);
            return fileName;
        }

        [Fact]
        public void BuilderFileParsesIntoOneEntryPerDatabase()
        {
            var data = XmlUpdateDataParser.Parse(Build("http://127.0.0.1/CatalogueUpdateInformation.bin"));

            Assert.Equal(2, data.Count);
            Assert.All(data, entry =>
            {
                Assert.Equal("/opt/catalogue/Catalogue.exe", entry.CatalogueExecutableFilename);
                Assert.Equal("app.exe \"7\"", entry.CatalogueStartupArguments);
                Assert.Equal("http://127.0.0.1/CatalogueUpdateInformation.bin", entry.CatalogueUpdateInformationUrl);
                Assert.Equal(Path.Combine(Folder, "logs", "Error.log"), entry.ErrorLogFileName);
            });
            // Entries keep the builder's order, so index 1 is database B.
            Assert.Equal("http://127.0.0.1/b/Index.bin", data[1].CatalogueDatabaseUpdateIndexUrl);
            Assert.Equal("/data/b/Catalogue.dxb", data[1].CatalogueDatabaseLocation);
            Assert.Equal("B", data[1].CatalogueUpdateLabel);
            Assert.Equal("/data/b/Update", data[1].CatalogueUpdateLocation);
        }

        [Fact]
        public void OptionalSettingsOverrideTheDefaults()
        {
            var fileName = Build("http://127.0.0.1/CatalogueUpdateInformation.bin");
            // The attributes are spliced into the opening tag by plain text replacement, which
            // works only while the builder writes exactly "<UpdateSettings>" with no attributes.
            File.WriteAllText(fileName, File.ReadAllText(fileName).Replace("<UpdateSettings>",
                "<UpdateSettings SuppressUserRequestMessages=\"1\" CloseUpdaterAutomatically=\"false\" DelayTimeBeforeUpdaterIsClosed=\"250\" NumberOfDownloadRetries=\"0\" DeleteBackupsAfterUpdate=\"0\">"));

            var entry = XmlUpdateDataParser.Parse(fileName)[0];

            // Flags parse from "1", "0" and "false" alike: "1" reads as true and "0" as false.
            Assert.True(entry.SuppressUserRequestMessages);
            Assert.False(entry.CloseUpdaterAutomatically);
            Assert.Equal(250, entry.DelayTimeBeforeUpdaterIsClosed);
            Assert.Equal(0, entry.NumberOfDownloadRetries);
            Assert.False(entry.DeleteBackupsAfterUpdate);
            // This attribute is not in the patched tag, so its value here is the default.
            Assert.True(entry.DeleteDownloadsAfterUpdate);
        }

        [Fact]
        public void SettingsWithoutTheCatalogueUrlAreRejectedAndLogged()
        {
            // The log must contain the exception's own message, so the parser writes to the error
            // log before throwing.
            var exception = Assert.Throws<ArgumentException>(() => XmlUpdateDataParser.Parse(Build(string.Empty)));

            Assert.Contains(exception.Message, File.ReadAllText(Path.Combine(Folder, "logs", "Error.log")));
        }

        [Fact]
        public void CommandLineIsReadByPosition()
        {
            // Positions: 0 program, 1 executable, 2 startup arguments, 3 database, 4 update
            // folder, 5 catalogue info URL, 6 index URL, 7 downloader class name (empty here), 8
            // retries, 9 suppress messages, 10 delete downloads, 11 delete backups, 12 error log,
            // 13 close automatically, 14 delay.
            var args = new[] { "CatalogueUpdater.exe", "/opt/Catalogue.exe", "7 7", "/data/Catalogue.dxb", "/data/Updates",
                "http://127.0.0.1/CatalogueUpdateInformation.bin", "http://127.0.0.1/CatalogueDatabaseUpdateIndex.bin", "",
                "3", "0", "1", "0", "/data/Logs/UpdateErrors.log", "1", "4000" };

            // A command line yields exactly one entry.
            var entry = Assert.Single(CommandLineDataParser.Parse(args));

            Assert.Equal("/opt/Catalogue.exe", entry.CatalogueExecutableFilename);
            Assert.Equal("7 7", entry.CatalogueStartupArguments);
            Assert.Equal("/data/Catalogue.dxb", entry.CatalogueDatabaseLocation);
            Assert.Equal("/data/Updates", entry.CatalogueUpdateLocation);
            Assert.Equal("http://127.0.0.1/CatalogueUpdateInformation.bin", entry.CatalogueUpdateInformationUrl);
            Assert.Equal("http://127.0.0.1/CatalogueDatabaseUpdateIndex.bin", entry.CatalogueDatabaseUpdateIndexUrl);
            Assert.Equal(string.Empty, entry.DownloaderClassName);
            // "3" at position 8 becomes three retries. The "0", "1", "0" after it map in order to
            // suppress messages false, delete downloads true and delete backups false.
            Assert.Equal(3, entry.NumberOfDownloadRetries);
            Assert.False(entry.SuppressUserRequestMessages);
            Assert.True(entry.DeleteDownloadsAfterUpdate);
            Assert.False(entry.DeleteBackupsAfterUpdate);
            Assert.Equal("/data/Logs/UpdateErrors.log", entry.ErrorLogFileName);
            Assert.True(entry.CloseUpdaterAutomatically);
            Assert.Equal(4000, entry.DelayTimeBeforeUpdaterIsClosed);
        }

        [Fact]
        public void TooFewArgumentsAreRejected()
        {
            // Only the program name is given, so every setting position is missing.
            Assert.Throws<ArgumentException>(() => CommandLineDataParser.Parse(new[] { "CatalogueUpdater.exe" }));
        }
    }
}
