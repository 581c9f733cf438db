/*
 * Checks the update server for newer catalogue data and, when the user agrees, hands the work to
 * an external updater program. CheckForUpdates builds one URI-based detector for each search
 * table, each reading its Catalogue.dxb timestamp. It adds one zero-timestamp detector for the
 * null database, combines them all and runs the check on a separate task. The first positive
 * result shows a Yes/No box, and Yes calls UpdateAll. UpdateAll writes an XML file describing
 * every database and starts CatalogueUpdater.exe with it. Errors are logged and swallowed
 * everywhere except in GetUriBasedUpdateDetector, which rethrows.
 */
using Dial.Catalogues.UpdateDetection;
using Dial.Catalogues.Updater.Xml;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions;
using Dial.PlugIns.Standard.Offline.Abstractions.Updater;
using Dial.PlugIns.Standard.Offline.Services;
using Dial.PlugInComponents.Translations;
using Microsoft.Extensions.Logging;
using Structure;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Windows.Forms;

namespace Dial.PlugIns.Standard.Offline.Updater
{
    public class PlugInUpdater : IPlugInUpdater
    {
        /// <summary>
        /// Every index URL below is this base plus a path starting with the manufacturer name,
        /// except the null-database index, which sits under common/.
        /// </summary>
        private const string ServerAddress = "https://updates.example/";

        private readonly IDatahubTelemetryProvider _telemetryProvider;
        /// <summary>
        /// Each entry's folder is expected to hold Catalogue.dxb, and UpdateAll passes an Update
        /// subfolder of that folder to the updater.
        /// </summary>
        private readonly List<SearchTableLocationInformation> _searchTablePaths;
        private readonly string _manufacturerOpkName;
        private readonly IMessageBoxService _messageBoxService;
        private readonly ILogger _logger;
        /// <summary>
        /// Built once in the constructor, under the shared common folder rather than the
        /// manufacturer folder.
        /// </summary>
        private readonly string _nullDatabaseUpdateIndexUri;

        private readonly string _updaterPath;
        /// <summary>
        /// Set on the first true result, so the prompt is shown at most once per instance, even if
        /// the user answers No.
        /// </summary>
        private bool _updateNotificationDisplayed = false;

        /// <summary>
        /// Uses the real MessageBoxService, while the other overload lets tests answer the prompt.
        /// </summary>
        public PlugInUpdater(IDatahubTelemetryProvider telemetryProvider, List<SearchTableLocationInformation> searchTablePaths, string manufacturerOpkName) : this(telemetryProvider, searchTablePaths, manufacturerOpkName, new MessageBoxService())
        {
        }

        public PlugInUpdater(IDatahubTelemetryProvider telemetryProvider, List<SearchTableLocationInformation> searchTablePaths, string manufacturerOpkName, IMessageBoxService messageBoxService)
        {
            _telemetryProvider = telemetryProvider;
            _searchTablePaths = searchTablePaths;
            _manufacturerOpkName = manufacturerOpkName;
            _messageBoxService = messageBoxService;
            // The logger comes from the telemetry provider, so the provider must be non-null when
            // constructed.
            _logger = _telemetryProvider.CreateLogger<PlugInUpdater>();
            _nullDatabaseUpdateIndexUri = ServerAddress + "common/NullDatabaseUpdateIndex.bin";

            // UpdateAll starts the updater from this path beside the running application.
            _updaterPath = System.IO.Path.Combine(Application.StartupPath, @"CatalogueUpdater.exe");
        }

        public void CheckForUpdates()
        {
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(CheckForUpdates));
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(CheckForUpdates), ActivityKind.Internal);
                var catalogueUpdateIndex = ServerAddress + $"{_manufacturerOpkName}/CatalogueUpdateInformation.bin";

                // Because GetUriBasedUpdateDetector rethrows, one unreadable Catalogue.dxb makes
                // ToList throw, and the catch below logs it, so no detector runs at all.
                var updateDetectors = new List<IUpdateDetector>(_searchTablePaths.Select(x => GetUriBasedUpdateDetector(x, catalogueUpdateIndex, _logger)).ToList());
                // The null database has no file to read, so NullMetadataReader supplies timestamp
                // 0 against the common index.
                var nullDatabaseUpdateDetector = GetUpdateDetector(_nullDatabaseUpdateIndexUri, catalogueUpdateIndex, new NullMetadataReader(), Application.ProductVersion, _logger);
                updateDetectors.Add(nullDatabaseUpdateDetector);

                var updateDetector = new CompositeUpdateDetector(updateDetectors);
                // The handler is attached before the check starts, so no result can arrive
                // unobserved.
                updateDetector.IsUpdateAvailable += OnUpdateAvailable;
                // Returns without waiting, so OnUpdateAvailable runs on that task's thread, and
                // exceptions thrown inside the check do not reach the catch here.
                Task.Factory.StartNew(updateDetector.CheckForDatabaseUpdate);
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(CheckForUpdates));
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(CheckForUpdates));
            }
        }

        /// <summary>
        /// Gets the <see cref="IUpdateDetector"/>.
        /// </summary>
        protected virtual IUpdateDetector GetUpdateDetector(string databaseUpdateIndexUrl, string catalogueUpdateIndex, IDatabaseMetadataReader databaseMetadataReader, string applicationVersion, ILogger logger)
        {
            // Overridable factory used for both the per-database and the null-database detectors,
            // so a subclass can return a fake detector.
            return new UriBasedUpdateDetector(databaseUpdateIndexUrl, catalogueUpdateIndex, databaseMetadataReader, applicationVersion, _logger);
        }

        /// <summary>
        /// Gets the <see cref="IUpdateDetector"/> for a specific database.
        /// </summary>
        protected virtual IUpdateDetector GetUriBasedUpdateDetector(SearchTableLocationInformation searchTableLocationInformation, string catalogueUpdateIndex, ILogger logger)
        {
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(GetUriBasedUpdateDetector));
                // When the search table path has no directory, the empty-string fallback makes
                // Path.Combine yield the relative name Catalogue.dxb.
                var dba = new DBA(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(searchTableLocationInformation.SearchTablePath) ?? string.Empty, "Catalogue.dxb"));
                // DbaMetadataReader closes this connection after each timestamp read and reopens
                // it when it finds it closed.
                dba.OpenDBConnection();

                return GetUpdateDetector(GetCatalogueDatabaseUpdateIndexUrl(searchTableLocationInformation.DatabaseInternalName), catalogueUpdateIndex,
                        new DbaMetadataReader(dba), Application.ProductVersion, logger);
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(GetUriBasedUpdateDetector));
                // Rethrown after logging, which aborts the caller's Select in CheckForUpdates.
                throw;
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(GetUriBasedUpdateDetector));
            }
        }

        /// <summary>
        /// A blank label drops the label segment: with manufacturer X, an empty label gives base +
        /// X/CatalogueDatabaseUpdateIndex.bin, and label L gives base +
        /// X/L/CatalogueDatabaseUpdateIndex.bin.
        /// </summary>
        private string GetCatalogueDatabaseUpdateIndexUrl(string label)
        {
            return string.IsNullOrWhiteSpace(label) ?
                ServerAddress + _manufacturerOpkName + "/CatalogueDatabaseUpdateIndex.bin" :
                $"{ServerAddress}{_manufacturerOpkName}/{label}/CatalogueDatabaseUpdateIndex.bin";
        }

        /// <summary>
        /// Handler for the composite detector's result, which ignores both null and false.
        /// </summary>
        private void OnUpdateAvailable(bool? updateAvailable)
        {
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(OnUpdateAvailable));
                if (_updateNotificationDisplayed)
                {
                    return;
                }

                if (updateAvailable == true)
                {
                    // Set before SuggestUpdate, so every later true result returns at the check
                    // above whatever the user answers.
                    _updateNotificationDisplayed = true;
                    SuggestUpdate();
                }
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(OnUpdateAvailable));
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(OnUpdateAvailable));
            }
        }

        private void SuggestUpdate()
        {
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(SuggestUpdate));
                var caption = Translations.UpdateAvailable;
                var messageText = Translations.OneOrMoreUpdatesAvailable;
                // The modal Yes/No box blocks this thread until the user answers.
                var result = _messageBoxService.Show(messageText, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    // Only Yes starts the updater, and any other result leaves the databases
                    // untouched.
                    UpdateAll();
                }
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(SuggestUpdate));
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(SuggestUpdate));
            }
        }

        /// <summary>
        /// Public and also usable without a prior check, since it does not consult any detector
        /// result.
        /// </summary>
        public void UpdateAll()
        {
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(UpdateAll));
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(UpdateAll), ActivityKind.Internal);
                _logger.LogInformation("Starting update for all databases");
                var args = Environment.GetCommandLineArgs();
                // Each element after the first is quoted and joined with spaces, so [app.exe, -x,
                // a b] becomes app.exe "-x" "a b". The Any guard is needed because Aggregate
                // throws on an empty sequence.
                var startupArguments = args.Any() ? args.Aggregate((cur, nxt) => $"{cur} \"{nxt}\"") : string.Empty;
                // Same URL as the catalogueUpdateIndex built in CheckForUpdates.
                var catalogueUpdateInformationUrl = ServerAddress + $"{_manufacturerOpkName}/" + "CatalogueUpdateInformation.bin";

                // The deferred Select runs only when the sequence is enumerated. Unlike
                // GetUriBasedUpdateDetector, paths here fall back to SearchTablePath itself when
                // it has no directory.
                var databaseUpdateInformation = _searchTablePaths
                    .Select(x => new DatabaseUpdateInformation
                    {
                        CatalogueDatabaseUpdateIndexUrl = GetCatalogueDatabaseUpdateIndexUrl(x.DatabaseInternalName),
                        DatabasePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(x.SearchTablePath) ?? x.SearchTablePath, "Catalogue.dxb"),
                        UpdateLabel = x.DatabaseLabel,
                        UpdateFolderPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(x.SearchTablePath) ?? x.SearchTablePath, "Update"),
                    });

                // Stays empty when the process has no main module.
                var catalogueExecutablePath = string.Empty;
                if (Process.GetCurrentProcess().MainModule != null)
                {
                    catalogueExecutablePath = Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
                }

                // The error log path is <temp>/<manufacturer>/Update/Error.log.
                var updateInformation = new UpdateInformation
                {
                    CatalogueExecutablePath = catalogueExecutablePath,
                    CatalogueStartupArguments = startupArguments,
                    CatalogueUpdateInformationUrl = catalogueUpdateInformationUrl,
                    DatabaseUpdateInformation = databaseUpdateInformation,
                    ErrorLogPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), _manufacturerOpkName, "Update", "Error.log"),
                };
                var xmlBuilder = new UpdateXmlBuilder(updateInformation);
                // The name depends only on the manufacturer, so a second UpdateAll for the same
                // manufacturer overwrites this file.
                var xmlFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{_manufacturerOpkName}_UpdateInfo.xml");
                xmlBuilder.Create(xmlFilename);

                // The XML path is quoted so a temp folder with spaces stays one argument, and
                // EnableRaisingEvents must be true or Exited never fires and the file is never
                // deleted.
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(_updaterPath, $"-xml \"{xmlFilename}\""),
                    EnableRaisingEvents = true,
                };

                // Runs when the updater exits, after UpdateAll has returned and outside its try
                // block.
                process.Exited += (_, _) => { System.IO.File.Delete(xmlFilename); };
                // Starts the updater without waiting for it, so the catalogue keeps running.
                process.Start();
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(UpdateAll));
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(UpdateAll));
            }
        }
    }
}
