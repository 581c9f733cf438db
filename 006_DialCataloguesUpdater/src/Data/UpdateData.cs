using System;
using System.IO;

namespace Dial.Catalogues.Updater.Data
{
    /// <summary>
    /// The settings of one entry of an update run: the catalogue program and one of its
    /// databases.
    /// </summary>
    public class UpdateData
    {
        public string CatalogueExecutableFilename { get; set; }

        public string CatalogueStartupArguments { get; set; }

        public string CatalogueUpdateInformationUrl { get; set; }

        /// <summary>
        /// The folder the downloads go to.
        /// </summary>
        public string CatalogueUpdateLocation { get; set; }

        public string CatalogueDatabaseLocation { get; set; }

        public string CatalogueDatabaseUpdateIndexUrl { get; set; }

        /// <summary>
        /// The name shown in the report.
        /// </summary>
        public string CatalogueUpdateLabel { get; set; }

        /// <summary>
        /// A class of the Dial.Net assembly, without namespace; empty for the default downloader.
        /// </summary>
        public string DownloaderClassName { get; set; } = string.Empty;

        public int NumberOfDownloadRetries { get; set; } = 3;

        public bool DeleteBackupsAfterUpdate { get; set; } = true;

        public bool DeleteDownloadsAfterUpdate { get; set; } = true;

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int DelayTimeBeforeUpdaterIsClosed { get; set; } = 4000;

        public bool CloseUpdaterAutomatically { get; set; } = true;

        public bool SuppressUserRequestMessages { get; set; }

        public string ErrorLogFileName { get; set; }

        /// <summary>
        /// "1"/"0" as on the command line, or "true"/"false".
        /// </summary>
        internal static bool ParseBoolean(string value)
        {
            return value == "1" || (value != "0" && bool.Parse(value));
        }

        /// <summary>
        /// Throws when a setting the update needs is empty; the message also goes to the error
        /// log that the settings name, since the form has no entry yet to log it through.
        /// </summary>
        internal void Validate()
        {
            string missing =
                string.IsNullOrEmpty(CatalogueUpdateInformationUrl) ? "the catalogue update information URL" :
                string.IsNullOrEmpty(CatalogueDatabaseUpdateIndexUrl) ? "the database update index URL" :
                string.IsNullOrEmpty(CatalogueDatabaseLocation) ? "the database path" :
                string.IsNullOrEmpty(CatalogueUpdateLocation) ? "the update folder" : null;
            if (missing == null) return;

            string message = "Invalid update settings: " + missing + " is missing.";
            if (!string.IsNullOrEmpty(ErrorLogFileName))
            {
                try { TextFileUtilities.WriteToTextFile(ErrorLogFileName, message); }
                catch (IOException) { }
            }
            throw new ArgumentException(message);
        }
    }
}
