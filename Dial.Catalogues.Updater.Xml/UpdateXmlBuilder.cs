using System.Linq;
using System.Xml.Linq;

namespace Dial.Catalogues.Updater.Xml
{
    /// <summary>
    /// Writes the settings file that the catalogue updater reads with "-xml &lt;file&gt;":
    /// <code>
    /// &lt;UpdateSettings&gt;
    ///   &lt;Catalogue ExecutablePath="" StartupArguments="" UpdateInformationUrl="" ErrorLogPath="" /&gt;
    ///   &lt;Database UpdateIndexUrl="" Path="" Label="" UpdateFolderPath="" /&gt; (one per database)
    /// &lt;/UpdateSettings&gt;
    /// </code>
    /// The updater also reads these optional attributes of UpdateSettings, which are not written
    /// here: DownloaderClassName, NumberOfDownloadRetries, DeleteBackupsAfterUpdate,
    /// DeleteDownloadsAfterUpdate, DelayTimeBeforeUpdaterIsClosed (ms),
    /// CloseUpdaterAutomatically, SuppressUserRequestMessages.
    /// </summary>
    public class UpdateXmlBuilder
    {
        readonly UpdateInformation _updateInformation;

        public UpdateXmlBuilder(UpdateInformation updateInformation)
        {
            _updateInformation = updateInformation;
        }

        public void Create(string fileName)
        {
            new XDocument(
                new XElement("UpdateSettings",
                    new XElement("Catalogue",
                        new XAttribute("ExecutablePath", _updateInformation.CatalogueExecutablePath ?? string.Empty),
                        new XAttribute("StartupArguments", _updateInformation.CatalogueStartupArguments ?? string.Empty),
                        new XAttribute("UpdateInformationUrl", _updateInformation.CatalogueUpdateInformationUrl ?? string.Empty),
                        new XAttribute("ErrorLogPath", _updateInformation.ErrorLogPath ?? string.Empty)),
                    _updateInformation.DatabaseUpdateInformation.Select(database =>
                        new XElement("Database",
                            new XAttribute("UpdateIndexUrl", database.CatalogueDatabaseUpdateIndexUrl ?? string.Empty),
                            new XAttribute("Path", database.DatabasePath ?? string.Empty),
                            new XAttribute("Label", database.UpdateLabel ?? string.Empty),
                            new XAttribute("UpdateFolderPath", database.UpdateFolderPath ?? string.Empty)))))
                .Save(fileName);
        }
    }
}
