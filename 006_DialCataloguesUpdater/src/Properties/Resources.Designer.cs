namespace Dial.Catalogues.Updater.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Dial.Catalogues.Updater.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap Download
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Download"); }
        }

        internal static string LabelDownloadFinished
        {
            get { return ResourceManager.GetString("LabelDownloadFinished"); }
        }

        internal static string LabelDownloadingDataIndexProgress
        {
            get { return ResourceManager.GetString("LabelDownloadingDataIndexProgress"); }
        }

        internal static string LabelDownloadingFileProgress
        {
            get { return ResourceManager.GetString("LabelDownloadingFileProgress"); }
        }

        internal static string LabelDownloadingProgress
        {
            get { return ResourceManager.GetString("LabelDownloadingProgress"); }
        }

        internal static string LabelError
        {
            get { return ResourceManager.GetString("LabelError"); }
        }

        internal static string LabelStartingDownloadingDataUpdateIndex
        {
            get { return ResourceManager.GetString("LabelStartingDownloadingDataUpdateIndex"); }
        }

        internal static string MessageBoxCloseRalnerenContent
        {
            get { return ResourceManager.GetString("MessageBoxCloseRalnerenContent"); }
        }

        internal static string MessageBoxCloseRalnerenTitle
        {
            get { return ResourceManager.GetString("MessageBoxCloseRalnerenTitle"); }
        }

        internal static string MessageBoxNewVersionAvailableContent
        {
            get { return ResourceManager.GetString("MessageBoxNewVersionAvailableContent"); }
        }

        internal static string MessageBoxNewVersionAvailableTitle
        {
            get { return ResourceManager.GetString("MessageBoxNewVersionAvailableTitle"); }
        }

        internal static string MessageBoxSetupDownloadedContent
        {
            get { return ResourceManager.GetString("MessageBoxSetupDownloadedContent"); }
        }

        internal static string MessageBoxSetupDownloadedTitle
        {
            get { return ResourceManager.GetString("MessageBoxSetupDownloadedTitle"); }
        }

        internal static string MessageBoxUpdateAvailableContent
        {
            get { return ResourceManager.GetString("MessageBoxUpdateAvailableContent"); }
        }

        internal static string MessageBoxUpdateAvailableTitle
        {
            get { return ResourceManager.GetString("MessageBoxUpdateAvailableTitle"); }
        }

        internal static string MessageBoxUpdaterReadyToUpdateDatabaseContent
        {
            get { return ResourceManager.GetString("MessageBoxUpdaterReadyToUpdateDatabaseContent"); }
        }

        internal static string MessageBoxUpdaterReadyToUpdateDatabaseTitle
        {
            get { return ResourceManager.GetString("MessageBoxUpdaterReadyToUpdateDatabaseTitle"); }
        }

        internal static string MessageRequestToCloseRalneren
        {
            get { return ResourceManager.GetString("MessageRequestToCloseRalneren"); }
        }

        internal static string StatusCatalogueUpdated
        {
            get { return ResourceManager.GetString("StatusCatalogueUpdated"); }
        }

        internal static string StatusDatabaseAvailable
        {
            get { return ResourceManager.GetString("StatusDatabaseAvailable"); }
        }

        internal static string StatusDatabaseInstallationCancelled
        {
            get { return ResourceManager.GetString("StatusDatabaseInstallationCancelled"); }
        }

        internal static string StatusDatabaseUpdateCancelled
        {
            get { return ResourceManager.GetString("StatusDatabaseUpdateCancelled"); }
        }

        internal static string StatusErrorOccured
        {
            get { return ResourceManager.GetString("StatusErrorOccured"); }
        }

        internal static string StatusInstallationCancelled
        {
            get { return ResourceManager.GetString("StatusInstallationCancelled"); }
        }

        internal static string StatusInvalidArgument
        {
            get { return ResourceManager.GetString("StatusInvalidArgument"); }
        }

        internal static string StatusRalnerenClosingRequestCancelled
        {
            get { return ResourceManager.GetString("StatusRalnerenClosingRequestCancelled"); }
        }

        internal static string StatusSetupStarted
        {
            get { return ResourceManager.GetString("StatusSetupStarted"); }
        }

        internal static string StatusStartingDatabaseUpdate
        {
            get { return ResourceManager.GetString("StatusStartingDatabaseUpdate"); }
        }

        internal static string StatusStartingUpdate
        {
            get { return ResourceManager.GetString("StatusStartingUpdate"); }
        }

        internal static string StatusUpdareDownloadsComplete
        {
            get { return ResourceManager.GetString("StatusUpdareDownloadsComplete"); }
        }

        internal static string StatusUpdateAborted
        {
            get { return ResourceManager.GetString("StatusUpdateAborted"); }
        }

        internal static string StatusUpdateDownloadedSuccesfully
        {
            get { return ResourceManager.GetString("StatusUpdateDownloadedSuccesfully"); }
        }
    }
}
