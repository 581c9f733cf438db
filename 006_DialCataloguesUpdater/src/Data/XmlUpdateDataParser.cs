/*
 * Turns the update settings XML into one UpdateData per Database element. The Catalogue attributes
 * and the root's optional attributes are copied into every entry, while each Database element
 * supplies its own index URL, path, label and update folder. Entries are validated only after all
 * have been built, and a file without Database elements is rejected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Dial.Catalogues.Updater.Data
{
    /// <summary>
    /// Reads the settings file that Dial.Catalogues.Updater.Xml.UpdateXmlBuilder writes (its
    /// layout is described there): one entry per Database element.
    /// </summary>
    public static class XmlUpdateDataParser
    {
        public static IList<UpdateData> Parse(string fileName)
        {
            XElement settings = XDocument.Load(fileName).Root;
            // Catalogue may be missing; the ?. operator and the string casts then leave its four
            // values null instead of throwing.
            XElement catalogue = settings.Element("Catalogue");
            List<UpdateData> updateData = settings.Elements("Database").Select(database =>
            {
                UpdateData data = new UpdateData
                {
                    CatalogueExecutableFilename = (string)catalogue?.Attribute("ExecutablePath"),
                    CatalogueStartupArguments = (string)catalogue?.Attribute("StartupArguments"),
                    CatalogueUpdateInformationUrl = (string)catalogue?.Attribute("UpdateInformationUrl"),
                    ErrorLogFileName = (string)catalogue?.Attribute("ErrorLogPath"),
                    CatalogueDatabaseUpdateIndexUrl = (string)database.Attribute("UpdateIndexUrl"),
                    CatalogueDatabaseLocation = (string)database.Attribute("Path"),
                    CatalogueUpdateLabel = (string)database.Attribute("Label"),
                    CatalogueUpdateLocation = (string)database.Attribute("UpdateFolderPath"),
                };

                // Root attributes override UpdateData's defaults only when present, so a missing
                // attribute keeps the default. The two integers go through int.Parse, so a
                // non-numeric value throws FormatException and the whole parse fails.
                string value;
                if ((value = (string)settings.Attribute("DownloaderClassName")) != null) data.DownloaderClassName = value;
                if ((value = (string)settings.Attribute("NumberOfDownloadRetries")) != null) data.NumberOfDownloadRetries = int.Parse(value);
                if ((value = (string)settings.Attribute("DeleteBackupsAfterUpdate")) != null) data.DeleteBackupsAfterUpdate = UpdateData.ParseBoolean(value);
                if ((value = (string)settings.Attribute("DeleteDownloadsAfterUpdate")) != null) data.DeleteDownloadsAfterUpdate = UpdateData.ParseBoolean(value);
                if ((value = (string)settings.Attribute("DelayTimeBeforeUpdaterIsClosed")) != null) data.DelayTimeBeforeUpdaterIsClosed = int.Parse(value);
                if ((value = (string)settings.Attribute("CloseUpdaterAutomatically")) != null) data.CloseUpdaterAutomatically = UpdateData.ParseBoolean(value);
                if ((value = (string)settings.Attribute("SuppressUserRequestMessages")) != null) data.SuppressUserRequestMessages = UpdateData.ParseBoolean(value);
                return data;
            }).ToList();

            // An empty list is refused here, before Validate runs, because Validate is called once
            // per entry and could never fail on none.
            if (updateData.Count == 0) throw new System.ArgumentException("Invalid update settings: no Database element.");
            foreach (UpdateData data in updateData) data.Validate();
            return updateData;
        }
    }
}
