/*
 * Runs one update pass: download the update information, compare its version with the running
 * catalogue and, only for a newer release, download the setup, close the catalogue, run the setup
 * and restart it. Each early return follows one call to Abort or Fail, so no later step runs once
 * one fails or is declined. Handlers can decline twice, before the setup download and before the
 * catalogue is closed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Dial.Net;
using Dial.WindowsProcessing;

namespace Dial.Catalogues.Update
{
    /// <summary>
    /// Updates the catalogue program: reads the update information on the server and, when it
    /// names a newer version, downloads the setup, closes the catalogue, runs the setup and starts
    /// the catalogue again.
    /// </summary>
    public class StandardCatalogueUpdateManager : CatalogueUpdateManagerBase
    {
        readonly string _catalogueUpdateInformationUrl;

        public StandardCatalogueUpdateManager(string catalogueUpdateInformationUrl, CatalogueExecutableInformation catalogueExecutable, string catalogueUpdatePath)
            : base(catalogueExecutable, catalogueUpdatePath)
        {
            _catalogueUpdateInformationUrl = catalogueUpdateInformationUrl;
        }

        public event EventHandler<RequestEventArgs> DownloadRequest;
        public event EventHandler<NetDownloaderProgressEventArgs> DownloadProgressChanged;
        public event EventHandler<DownloadCompletedEventArgs> DownloadFinished;
        public event EventHandler<RequestEventArgs> CatalogueUpdateRequest;
        public event EventHandler<SetupEventArgs> CatalogueSetupStarting;
        public event EventHandler<SetupEventArgs> CatalogueSetupProgress;
        public event EventHandler<SetupEventArgs> CatalogueSetupFinished;

        protected override void Update()
        {
            string informationFileName;
            // No progress handler is passed here, so DownloadProgressChanged is raised only for
            // the setup download.
            AsyncCompletedEventArgs result = Download(_catalogueUpdateInformationUrl, null, null, out informationFileName);
            if (result.Cancelled) { Abort("The catalogue update was cancelled."); return; }
            if (result.Error != null) { Fail("The catalogue update information could not be downloaded: " + result.Error.Message, result.Error); return; }

            CatalogueUpdateReleaseInformation release = CatalogueUpdateReleaseInformation.Load(informationFileName);
            CleanUp();
            // Release 3.2 against executable 3.2 finishes as up to date, while 3.3 goes on.
            if (new Version(release.Version) <= CatalogueExecutable.Version)
            {
                Finish("The catalogue is up to date.");
                return;
            }

            // A false Request ends the pass as cancelled; the release is passed as the optional
            // object.
            if (!Request(DownloadRequest, release)) { Abort("The catalogue update was cancelled."); return; }

            string setupFileName;
            result = Download(release.DownloadUrl, release, DownloadProgressChanged, out setupFileName);
            // This is raised before the result is checked, so handlers also see cancelled and
            // failed downloads.
            DownloadFinished?.Invoke(this, new DownloadCompletedEventArgs(result, result.Error));
            if (result.Cancelled) { Abort("The catalogue update was cancelled."); return; }
            if (result.Error != null) { Fail("The catalogue setup could not be downloaded: " + result.Error.Message, result.Error); return; }

            if (!Request(CatalogueUpdateRequest, release)) { Abort("The catalogue update was cancelled."); return; }

            // The catalogue is closed only after both confirmations and a successful setup
            // download.
            CloseCatalogue();

            CatalogueSetupStarting?.Invoke(this, new SetupEventArgs("Running the setup of version " + release.Version + " ..."));
            using (Process setup = Processing.StartProcess(setupFileName, ProcessWindowStyle.Normal, string.Empty, false))
            {
                // Polling each second raises CatalogueSetupProgress about once a second while the
                // setup runs.
                while (!setup.WaitForExit(1000))
                {
                    CatalogueSetupProgress?.Invoke(this, new SetupEventArgs("The setup is running ..."));
                }
                // A non-zero exit code fails with no exception and returns before StartCatalogue,
                // which leaves the catalogue closed.
                if (setup.ExitCode != 0) { Fail("The setup ended with exit code " + setup.ExitCode + ".", null); return; }
            }
            CatalogueSetupFinished?.Invoke(this, new SetupEventArgs("The setup has finished."));

            StartCatalogue();
            Finish("The catalogue was updated to version " + release.Version + ".");
        }
    }
}
