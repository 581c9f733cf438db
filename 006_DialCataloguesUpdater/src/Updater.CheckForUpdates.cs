/*
 * Starts an update check for the local database: it builds a detector from the server path for
 * _manufName, a metadata reader on _databasePath and _productversion, then runs the check on a
 * pool task.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Dial.Catalogues.UpdateDetection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Dial.Catalogues.Updater
{
    internal partial class Updater
    {
        /// <summary>
        /// Checks the manufacturer's update server on a pool thread; the result comes back on the
        /// dispatcher thread, through OnUpdateAvailable.
        /// </summary>
        private void CheckForUpdates(object? sender, EventArgs e)
        {
            // The dispatcher is taken on the calling thread before the task starts, so the handler
            // can post the result back to that thread.
            var dispatcher = Dispatcher.CurrentDispatcher;
            var serverPath = $"http://www.catalogue-plugins.example/{_manufName}/";
            _updateDetector = new UriBasedUpdateDetector(
                serverPath + "CatalogueDatabaseUpdateIndex.bin",
                serverPath + "CatalogueUpdateInformation.bin",
                new DatabaseMetadataReader(_databasePath),
                _productversion,
                NullLogger.Instance);
            // The handler is attached before the check starts, so a fast result is not missed.
            _updateDetector.IsUpdateAvailable += updateAvailable => dispatcher.BeginInvoke(new Action(() => OnUpdateAvailable(updateAvailable)));
            Task.Factory.StartNew(_updateDetector.CheckForDatabaseUpdate);
        }
    }
}
