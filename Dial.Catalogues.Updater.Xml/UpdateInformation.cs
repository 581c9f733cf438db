using System.Collections.Generic;

namespace Dial.Catalogues.Updater.Xml
{
    /// <summary>
    /// What the catalogue updater is to update: the catalogue program and its databases.
    /// </summary>
    public class UpdateInformation
    {
        public string CatalogueExecutablePath { get; set; }

        public string CatalogueStartupArguments { get; set; }

        public string CatalogueUpdateInformationUrl { get; set; }

        public IEnumerable<DatabaseUpdateInformation> DatabaseUpdateInformation { get; set; }

        public string ErrorLogPath { get; set; }
    }
}
