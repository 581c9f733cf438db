using System;
using System.ComponentModel;
using System.IO;
using Dial.Catalogues.Update;
using Dial.Net;
using Microsoft.Extensions.Logging;

namespace Dial.Catalogues.UpdateDetection
{
    /// <summary>
    /// Downloads the database update index and the catalogue update information from their URLs
    /// (http(s):// or file://) and tells whether the index holds an update newer than the
    /// database's timestamp or the information names a catalogue version newer than the
    /// application's.
    /// </summary>
    public class UriBasedUpdateDetector : IUpdateDetector
    {
        readonly string _databaseUpdateIndexUrl;
        readonly string _catalogueUpdateInformationUrl;
        readonly IDatabaseMetadataReader _databaseMetadataReader;
        readonly string _applicationVersion;
        readonly ILogger _logger;
        volatile INetDownloader _downloader;
        volatile bool _aborted;

        public UriBasedUpdateDetector(string databaseUpdateIndexUrl, string catalogueUpdateInformationUrl, IDatabaseMetadataReader databaseMetadataReader, string applicationVersion, ILogger logger)
        {
            _databaseUpdateIndexUrl = databaseUpdateIndexUrl;
            _catalogueUpdateInformationUrl = catalogueUpdateInformationUrl;
            _databaseMetadataReader = databaseMetadataReader;
            _applicationVersion = applicationVersion;
            _logger = logger;
        }

        public event Action<bool?> IsUpdateAvailable;

        public void CheckForDatabaseUpdate()
        {
            _aborted = false;
            bool? updateAvailable;
            try
            {
                long databaseTimestamp = _databaseMetadataReader.GetTimestamp();
                updateAvailable = Download(_databaseUpdateIndexUrl, fileName =>
                        CatalogueDatabaseUpdateFileInformation.SelectNewerThan(CatalogueDatabaseUpdateFileInformation.LoadIndex(fileName), databaseTimestamp).Count != 0)
                    || Download(_catalogueUpdateInformationUrl, fileName =>
                        new Version(CatalogueUpdateReleaseInformation.Load(fileName).Version) > ParseVersion(_applicationVersion));
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, "Update check against {Url} failed", _databaseUpdateIndexUrl);
                updateAvailable = null;
            }

            IsUpdateAvailable?.Invoke(updateAvailable);
        }

        public void AbortUpdateCheck()
        {
            _aborted = true;
            _downloader?.Cancel();
        }

        /// <summary>
        /// Downloads to a temporary file, reads it and deletes it.
        /// </summary>
        bool Download(string url, Func<string, bool> read)
        {
            if (_aborted) throw new OperationCanceledException();

            string fileName = Path.GetTempFileName();
            try
            {
                INetDownloader downloader = (INetDownloader)Activator.CreateInstance(NetDownloaderType.Default);
                _downloader = downloader;
                AsyncCompletedEventArgs result = downloader.DownloadFile(url, fileName, null);
                _downloader = null;
                if (result.Cancelled) throw new OperationCanceledException();
                if (result.Error != null) throw result.Error;
                return read(fileName);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Reads the leading version number of a product version such as "1.2.3+build".
        /// </summary>
        static Version ParseVersion(string version)
        {
            return new Version(version.Split('+', '-', ' ')[0]);
        }
    }
}
