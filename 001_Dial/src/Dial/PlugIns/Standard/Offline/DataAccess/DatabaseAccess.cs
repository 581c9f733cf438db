/*
 * Keeps one shared instance that opens catalogue databases, holds a DBA handle for each, and
 * gathers their articles and regions into shared lists. Initialization first resets state and sets
 * the expected database count. It then opens Catalogue.dxb next to each search table, records it
 * in _dbaRepository, and starts an article structure generator per table. Each generator's
 * StructureCreated callback runs LoadProducts. That method appends results under a named mutex
 * and, when the loaded count reaches the expected count, corrects the articles, raises
 * ArticlesRead and clears IsBusy. Afterwards the converters and SendToRalneren find databases
 * through GetDba and LoadImageFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PhotometryExport.PhotometrySuiteWrapping;
using Dial.PlugIns.Backend.DataCorrection;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions;
using Dial.PlugIns.Standard.Offline.Abstractions.Controller;
using Dial.PlugIns.Standard.Offline.Model;
using Dial.PlugInComponents;
using Dial.PlugInComponents.Model;
using Dial.PlugInComponents.Translations;
using File = Structure.File;
using Dial.Ralneren.LuminaireDataTools;
using Dial.PlugIns.Standard.Offline.Resources;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Standard.Offline.DataAccess
{
    public class DatabaseAccess : IDatabaseAccess
    {
        /// <summary>
        /// Lazy builds the instance once, even if several threads ask for it at the same time.
        /// </summary>
        private static readonly Lazy<DatabaseAccess> LazyInstance = new(() => { return new DatabaseAccess(); });
        private IDatahubTelemetryProvider _telemetryProvider = null!;
        /// <summary>
        /// Stays null until GetInstance with a provider or an initialization runs, which is why
        /// most calls use ?. on it.
        /// </summary>
        private ILogger _logger = null!;
        /// <summary>
        /// One entry per opened database, replaced by a new list on every initialization. The
        /// parallel path also uses it as its lock object.
        /// </summary>
        private List<DbaRepository> _dbaRepository = [];

        /// <summary>
        /// Expected and completed database counts; LoadProducts compares them to spot the last
        /// database.
        /// </summary>
        private int _nrDatabases;

        private int _nrLoadedDatabases;

        private bool _demoMode;

        private ILanguageController _languageController = null!;

        public List<Article> Articles { get; set; } = [];

        public List<Region> Regions { get; set; } = [];

        public int LanguageId { get; set; } = 0;

        /// <summary>
        /// True from InitializeDatabaseAccess until the last database's products are loaded.
        /// </summary>
        public bool IsBusy { get; set; } = false;

        /// <summary>
        /// Set only by the single-database path.
        /// </summary>
        public string DatabaseInternalName { get; set; } = string.Empty;

        /// <summary>
        /// Starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public event Action ArticlesRead = (() => { });

        /// <summary>
        /// Each call repoints the logger and telemetry provider of the one shared instance.
        /// </summary>
        public static DatabaseAccess GetInstance(IDatahubTelemetryProvider telemetryProvider)
        {
            var instance = LazyInstance.Value;
            instance._telemetryProvider = telemetryProvider;
            instance._logger = telemetryProvider.CreateLogger<DatabaseAccess>();
            return instance;
        }

        public static DatabaseAccess GetInstance()
        {
            return LazyInstance.Value;
        }

        /// <summary>
        /// Opens exactly one catalogue. Demo mode changes only what SendToRalneren sends; the
        /// catalogue is still opened and read.
        /// </summary>
        public void InitializeSingleDatabaseAccess(SearchTableLocationInformation searchTableLocationInformation, IDatahubTelemetryProvider telemetryProvider, ILanguageController languageController, bool demoMode)
        {
            try
            {
                _logger?.MethodCalled();

                using var activity = telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(InitializeSingleDatabaseAccess));

                _demoMode = demoMode;
                InitializeDatabaseAccess(telemetryProvider, languageController, 1);

                DatabaseInternalName = searchTableLocationInformation.DatabaseInternalName;

                // A search table at dir\table gives dir\Catalogue.dxb. If the path has no
                // directory part, the bare file name is used.
                string dbFilePath = Path.Combine(Path.GetDirectoryName(searchTableLocationInformation.SearchTablePath) ?? string.Empty, "Catalogue.dxb");
                _dbaRepository = [];

                var dba = InitializeDba(dbFilePath);
                
                dba.OpenDBConnection();
                _dbaRepository.Add(new DbaRepository
                {
                    DatabaseInternalName = DatabaseInternalName,
                    Dba = dba,
                    UseReducedImages = dba.AreReducedImagesAvailable()
                });

                // Started after the count is set to 1, so this generator's single StructureCreated
                // callback completes loading.
                InitArticleStructureGenerator(searchTableLocationInformation.SearchTablePath);
            }
            catch (Exception exception)
            {
                _logger?.UnhandledException(exception);
                throw;
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        public void InitializeMultiDatabaseAccess(List<SearchTableLocationInformation> searchTableLocationInformation, IDatahubTelemetryProvider telemetryProvider, ILanguageController languageController, string databaseForManufacturerInfo)
        {
            try
            {
                _logger?.MethodCalled();

                using var activity = telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(InitializeMultiDatabaseAccess));

                // The count equals the list size. With an empty list no generator starts,
                // ArticlesRead is never raised and IsBusy stays true.
                InitializeDatabaseAccess(telemetryProvider, languageController, searchTableLocationInformation.Count);
                _dbaRepository = [];

                // Databases open concurrently, so repository order follows completion order and
                // not input order. Exceptions from the bodies reach the catch below as an
                // AggregateException.
                Parallel.ForEach(searchTableLocationInformation,
                    info =>
                    {
                        string dbFilePath = Path.Combine(Path.GetDirectoryName(info.SearchTablePath) ?? string.Empty, "Catalogue.dxb");
                        var dba = InitializeDba(dbFilePath);

                        dba.OpenDBConnection();
                        var useReducedImages = dba.AreReducedImagesAvailable();
                        // List<T> is not thread-safe. Only the add is locked, so opening a
                        // database stays outside the lock.
                        lock (_dbaRepository)
                        {
                            _dbaRepository.Add(new DbaRepository
                            {
                                DatabaseInternalName = info.DatabaseInternalName,
                                Dba = dba,
                                UseReducedImages = useReducedImages
                            });
                        }


                        InitArticleStructureGenerator(info.SearchTablePath);
                    });
            }
            catch (Exception exception)
            {
                _logger?.UnhandledException(exception);
                throw;
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        /// Resets the shared state before any DBA is opened, including new Articles and Regions
        /// lists. Lists handed out earlier keep their old contents.
        /// </summary>
        private void InitializeDatabaseAccess(IDatahubTelemetryProvider telemetryProvider, ILanguageController languageController, int nrDatabases)
        {
            try
            {
                _logger = telemetryProvider.CreateLogger<DatabaseAccess>();
                _telemetryProvider = telemetryProvider;
                _logger?.MethodCalled();
                IsBusy = true;
                _languageController = languageController;
                LanguageId = languageController.LanguageId;
                _nrDatabases = nrDatabases;
                _nrLoadedDatabases = 0;

                Articles = [];
                Regions = [];
            }
            catch (Exception exception)
            {
                _logger?.UnhandledException(exception);
                throw;
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        ///     Initializes DBA.
        /// </summary>
        /// <param name="dbFilePath">The database file path.</param>
        public Structure.DBA InitializeDba(string dbFilePath)
        {
            try
            {
                _logger?.MethodCalled();
                // The connection is not opened here; both initializers call OpenDBConnection on
                // the returned DBA.
                return new Structure.DBA(dbFilePath)
                {
                    UseCatalogueCache = true,
                    ArticleCacheLimit = 100L,
                    ArticleCacheStrategy = Structure.DBA.CacheStrategy.LRU,
                    ItemCacheLimit = 1000L,
                    ItemCacheStrategy = Structure.DBA.CacheStrategy.LRU
                };
            }
            catch (Exception exception)
            {
                _logger?.UnhandledException(exception);
                throw;
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        /// Failures here are only logged. A database whose generator does not start never counts as
        /// loaded.
        /// </summary>
        private void InitArticleStructureGenerator(string searchTablePath)
        {
            try
            {
                _logger?.MethodCalled();
                var articleStructureGenerator = new PlugInComponents.ArticleStructureGenerator(searchTablePath);
                // The handlers are attached before ReadArticles, so an event raised during that
                // call is not missed.
                articleStructureGenerator.StructureCreated += () => LoadProducts(articleStructureGenerator);
                articleStructureGenerator.OnError += CantCreateArticleStructure;
                articleStructureGenerator.ReadArticles(false);
            }
            catch (Exception exception)
            {
                _logger?.UnhandledException(exception);
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        /// Shows the database error message and then ends the process with exit code 0.
        /// </summary>
        private void CantCreateArticleStructure(Exception exception)
        {
            try
            {
                _logger?.MethodCalled();
                _logger?.UnhandledException(exception);
                MessageBox.Show(Translations.DatabaseIssueMessage, Translations.UnexpectedErrorOccured);
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                _logger?.UnhandledException(e);
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        /// Runs once per database. With 3 databases, the first two calls raise the counter to 1 and
        /// 2. The third makes it 3, equal to _nrDatabases, so only that call corrects the data and
        /// raises ArticlesRead.
        /// </summary>
        private void LoadProducts(PlugInComponents.ArticleStructureGenerator articleStructureGenerator)
        {
            try
            {
                _logger?.MethodCalled();

                var isLast = false;
                // Every call creates a Mutex with the same name, so all calls share one
                // operating-system mutex and the appends and counting happen one at a time.
                using (var mutex = new Mutex(false, nameof(LoadProducts)))
                {
                    var hasHandle = false;
                    try
                    {
                        // WaitOne without a timeout blocks until the mutex is acquired. hasHandle
                        // makes sure only an acquired mutex is released.
                        hasHandle = mutex.WaitOne();
                        Articles.AddRange(articleStructureGenerator.Articles.Values);
                        MergeRegions(articleStructureGenerator.Regions);
                        _nrLoadedDatabases++;
                        // An exception in AddRange or MergeRegions skips the increment, so that
                        // database is not counted.
                        isLast = _nrLoadedDatabases == _nrDatabases;
                    }
                    catch (Exception e)
                    {
                        _logger?.UnhandledException(e);
                    }
                    finally
                    {
                        if (hasHandle)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }

                // Runs outside the mutex, because only the call whose increment reached the total
                // gets here.
                if (isLast)
                {
                    // Corrects the merged article list in place before subscribers are told it is
                    // ready.
                    new DataCorrector(_telemetryProvider.DatahubLoggerFactory, _telemetryProvider.InstrumentationSource).CorrectArticleInfos(Articles);

                    InvokeArticlesRead();
                    IsBusy = false;
                }
            }
            catch (Exception e)
            {
                _logger?.UnhandledException(e);
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        /// Merges regions by name, ignoring case through ToLower. The first region with a name is
        /// kept, and later regions with the same name add their UsedInArticles to it. Regions
        /// "North" and then "NORTH" become one "North" entry that holds both usage lists.
        /// </summary>
        private void MergeRegions(System.Collections.Concurrent.ConcurrentDictionary<int, Region> newRegions)
        {
            try
            {
                _logger?.MethodCalled();
                foreach (var region in newRegions.Values)
                {
                    if (!Regions.Any(r => r.Name.ToLower().Equals(region.Name.ToLower())))
                    {
                        Regions.Add(region);
                    }
                    else
                    {
                        Regions.First(r => r.Name.ToLower().Equals(region.Name.ToLower())).UsedInArticles
                            .AddRange(region.UsedInArticles);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger?.UnhandledException(exception);
                throw;
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        /// In demo mode it always sends the built-in demo luminaire, whatever the article.
        /// Otherwise it loads the article's luminaire in the current language and sends it, unless
        /// its photometries are invalid. Errors are logged and not rethrown. The wait cursor lasts
        /// for the whole send.
        /// </summary>
        public void SendToRalneren(Article article)
        {
            try
            {
                _logger?.MethodCalled();
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(SendToRalneren));

                using (new WaitCursor())
                {
                    if (_demoMode)
                    {
                        var creator = new ULDCreatorClass();
                        creator.CreateFromSafearray(Resource.DemoLuminaire);
                        creator.SendToProject();
                    }
                    else
                    {
                        var dba = GetDba(article.Database.InternalName);

                        if (dba == null)
                        {
                            _logger?.LogError("Cannot get dba");
                            return;
                        }
                        
                        using var smc = new Structure.ProcessManagement.SingleCoreMode();
                        // Without a language controller the fixed language id 2057 is used.
                        var luminaire = dba.GetLuminaireUsingFileCache(article.NodeId, _languageController?.LanguageId ?? 2057);

                        if (Structure.ULDEngine.HasArticleInvalidPhotometries(luminaire))
                        {
                            _logger?.LogError($"Article has invalid photometries: {article.Name}_{article.Number}");
                            return;
                        }
                        
                        Structure.ULDEngine.CreateULDAndSendToProject(luminaire, false, true);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger?.UnhandledException(exception);
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        /// Returns null for file id 0 or when no DBA is found. When the database has reduced
        /// images, it tries the reduced file first and falls back to the full file on any
        /// exception. Other exceptions are logged and rethrown.
        /// </summary>
        public File LoadImageFile(int fileNodeId, string databaseInternalName)
        {
            try
            {
                _logger?.MethodCalled();

                if(fileNodeId == 0)
                {
                    return null;
                }

                var dba = GetDba(databaseInternalName);

                if(dba == null)
                {
                    return null;
                }

                if (!GetUseReducedImages(databaseInternalName))
                {
                    return dba.GetFile(fileNodeId, true, false);
                }

                try
                {
                    return dba.GetReducedImageFile(fileNodeId, true, false);
                }
                catch (Exception)
                {
                    return dba.GetFile(fileNodeId, true, false);
                }
            }
            catch (Exception exception)
            {
                _logger?.UnhandledException(exception);
                throw;
            }
            finally
            {
                _logger?.MethodFinished();
            }
        }

        /// <summary>
        /// A blank name returns the only database, or null when there are several. A non-blank name
        /// must match exactly and with case, otherwise First throws InvalidOperationException. A
        /// blank name with an empty repository throws from the indexer.
        /// </summary>
        public Structure.DBA GetDba(string databaseInternalName)
        {
            if (_dbaRepository.Count > 1 && string.IsNullOrWhiteSpace(databaseInternalName))
            {
                _logger.LogError("Database is not specified on article");
                return null;
            }

            return string.IsNullOrWhiteSpace(databaseInternalName)
                ? _dbaRepository[0].Dba
                : _dbaRepository.First(x => x.DatabaseInternalName.Equals(databaseInternalName)).Dba;
        }

        /// <summary>
        /// Uses the same lookup as GetDba but without the check for several databases. A blank name
        /// therefore reads the first entry.
        /// </summary>
        private bool GetUseReducedImages(string databaseInternalName)
        {
            return string.IsNullOrWhiteSpace(databaseInternalName)
                ? _dbaRepository[0].UseReducedImages
                : _dbaRepository.First(x => x.DatabaseInternalName.Equals(databaseInternalName)).UseReducedImages;
        }

        private void InvokeArticlesRead()
        {
            // Called only from the last LoadProducts call, after data correction.
            ArticlesRead();
        }
    }
}
