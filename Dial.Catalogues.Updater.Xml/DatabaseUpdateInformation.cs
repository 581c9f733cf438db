namespace Dial.Catalogues.Updater.Xml
{
    public class DatabaseUpdateInformation
    {
        public string CatalogueDatabaseUpdateIndexUrl { get; set; }

        public string DatabasePath { get; set; }

        public string UpdateLabel { get; set; }

        /// <summary>
        /// The folder the updates are downloaded to.
        /// </summary>
        public string UpdateFolderPath { get; set; }
    }
}
