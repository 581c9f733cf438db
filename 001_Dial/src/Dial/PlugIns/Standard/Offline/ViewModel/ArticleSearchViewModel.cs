/*
 * Coordinates the offline article search screen. It owns an ArticleListViewModel for results, a
 * FilterViewModel for region and filter choices, and an optional ArticleDetailsViewModel. Results
 * come either from the filter's ShowResult event or from a text search over the filter's selected
 * region. Both paths go through ShowArticles, which stores the unsorted list, sorts it by
 * SelectedSortDefinition and hands it to the article list. Changing the sort re-sorts the stored
 * list, opening an article creates a details view model, and a database choice in the filter is
 * forwarded through DatabaseSelected.
 */
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Backend.ArticleSearch;
using Dial.PlugIns.Backend.ResultList;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions;
using Dial.PlugIns.Standard.Offline.Abstractions.Tracking;
using Dial.PlugIns.Standard.Offline.DataAccess;
using Dial.Datahub.Telemetry.Tracking;
using Microsoft.Extensions.Logging;
using System.Windows.Input;


namespace Dial.PlugIns.Standard.Offline.ViewModel
{
    internal class ArticleSearchViewModel : ViewModelBase
    { 
        private readonly DatabaseAccess _databaseAccess;
        private readonly IDatahubTelemetryProvider _telemetryProvider;
        private readonly LocalizedConfiguration _config;
        private readonly ArticleSorter _articleSorter;
        private readonly List<SearchTableLocationInformation> _searchTablePaths;
        /// <summary>
        /// Passed unchanged to every ArticleDetailsViewModel created in ShowArticleDetails.
        /// </summary>
        private readonly bool _demoMode;

        public event Action<SearchTableLocationInformation>? DatabaseSelected;

        public ICommand TextSearchCommand { get; set; }
        public ICommand TextSearchButtonCommand { get; set; }
        public ICommand ResetTextSearchButtonCommand { get; set; }
        public ICommand SortArticleListCommand { get; set; }

        public ArticleListViewModel ArticleList { get; set; }
        public FilterViewModel Filter { get; set; }

        private SortDefinition _selectedSortDefinition = new();
        public SortDefinition SelectedSortDefinition
        {
            get => _selectedSortDefinition;
            set
            {
                _selectedSortDefinition = value;
                RaisePropertyChanged(nameof(SelectedSortDefinition));
            } 
        }

        public List<SortDefinition> Sorting { get; set; } = [];

        private string _searchText = string.Empty;
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        private ArticleDetailsViewModel? _articleDetails;
        public ArticleDetailsViewModel? ArticleDetails
        {
            get => _articleDetails;
            set
            {
                _articleDetails = value;
                RaisePropertyChanged(nameof(ArticleDetails));
            }
        }


        /// <summary>
        /// The last result set in its unsorted form. It is kept so ChangeSortOrder can re-sort it
        /// without running the search again.
        /// </summary>
        private List<Article> _articles = [];
        /// <summary>
        /// Set by InvokeDatabaseSelected. While it is true, ChangeSortOrder returns without
        /// re-sorting.
        /// </summary>
        private bool _changingDatabase = false;
        private readonly ILogger _logger;

        public ArticleSearchViewModel(DatabaseAccess databaseAccess, LocalizedConfiguration config, IDatahubTelemetryProvider telemetryProvider, List<SearchTableLocationInformation> searchTablePaths, bool demoMode)
        {
            _databaseAccess = databaseAccess;
            _config = config;
            _telemetryProvider = telemetryProvider;
            _searchTablePaths = searchTablePaths;
            _demoMode = demoMode;
            _logger = _telemetryProvider.CreateLogger<ArticleSearchViewModel>();
            _articleSorter = new(_telemetryProvider.DatahubLoggerFactory, _telemetryProvider.InstrumentationSource);

            // LoadSorting runs first so SelectedSortDefinition holds a real definition before
            // anything can be sorted.
            LoadSorting();
            InitializeCommands();

            InitializeArticleList();
            LoadFilter();
        }

        private void InitializeCommands()
        {
            // Each handler catches here because the inner methods log and then rethrow. Without
            // this, the exception would escape the command. For the keyboard search, a null
            // parameter becomes an empty string.
            TextSearchCommand = new RelayCommand(async param =>
            {
                try
                {
                    await TextSearch(param ?? string.Empty);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while searching for text.");
                }
            });

            // The button search uses the bound SearchText instead of the command parameter, and it
            // does not check the Return key.
            TextSearchButtonCommand = new RelayCommand(async _ =>
            {
                try
                {
                    await SearchArticlesForText(SearchText);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while searching for text.");
                }
            });

            ResetTextSearchButtonCommand = new RelayCommand(_ => ResetTextSearch());

            SortArticleListCommand = new RelayCommand(async _ =>
            {
                try
                {
                    await ChangeSortOrder();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while sorting articles.");
                }
            });
        }

        private void InitializeArticleList()
        {
            try
            {
                _logger.MethodCalled();
                ArticleList = new(_databaseAccess, _telemetryProvider);
                ArticleList.ShowArticle += ShowArticleDetails;
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private void LoadFilter()
        {
            try
            {
                _logger.MethodCalled();
                Filter = new(_databaseAccess, _config, _searchTablePaths, _telemetryProvider);

                // Filter results replace the list and then clear the search box, so no old search
                // text is left next to results that did not come from it.
                Filter.ShowResult += async result =>
                {
                    await ShowArticles(result);

                    SearchText = "";
                };

                Filter.ResetArticleSearch += ResetArticleSearch;
                Filter.DatabaseSelected += InvokeDatabaseSelected;
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        
        }

        private void LoadSorting()
        {
            try
            {
                _logger.MethodCalled();

                // Sorting[0] becomes the default sort. An empty SortOrder list would throw here,
                // and the rethrow stops construction.
                ArticleSortOrder sortOrder = new();
                Sorting = sortOrder.SortOrder;
                SelectedSortDefinition = Sorting[0];
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        /// <summary>
        /// The articles are stored before sorting, the sorted list goes to the article list, and
        /// any open details panel is closed so it cannot show an article from the previous results.
        /// </summary>
        private async Task ShowArticles(List<Article> articles)
        {
            try
            {
                _logger.MethodCalled();
                _articles = articles;
                List<Article> sortedResults = _articleSorter.SortArticles(articles, SelectedSortDefinition);

                if (ArticleList != null)
                {
                    await ArticleList.ShowArticles(sortedResults);
                }
                ArticleDetails = null;
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private void ShowArticleDetails(Article article)
        {
            try
            {
                _logger.MethodCalled();
                // Each call replaces any earlier details view model. Its Close event sets
                // ArticleDetails back to null, which hides the panel.
                ArticleDetails = new(_databaseAccess, article, _config, _telemetryProvider, _demoMode);
                ArticleDetails.Close += () =>
                {
                    ArticleDetails = null;
                };
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private async Task TextSearch(object param)
        {
            try
            {
                _logger.MethodCalled();
                // The key state is read at the moment the command runs. A search only happens if
                // Return is down then, and any other keystroke that fires the command does
                // nothing.
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    string searchValue = param as string ?? string.Empty;
                    await SearchArticlesForText(searchValue);
                }
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private async Task SearchArticlesForText(string searchValue)
        {
            try
            {
                _logger.MethodCalled();
                // An empty or whitespace-only value is not searched. For example, "   " resets the
                // filter's search, the same as clearing the box.
                if (string.IsNullOrWhiteSpace(searchValue))
                {
                    Filter?.ResetSearch();
                    return;
                }

                // Filters are reset before the region's articles are read. With no Filter, the
                // list is empty and the search shows an empty result.
                Filter?.ResetFilters(false);

                List<Article> articles = Filter?.GetArticlesFromSelectedRegion() ?? [];
                // The cast throws if the tracker is another model type. That aborts the search
                // before any results are shown, and the command handler logs it.
                SilverOfflineTrackingModelV1 trackingModel = (SilverOfflineTrackingModelV1)_telemetryProvider.Tracker;
                trackingModel.SearchValues ??= [];
                trackingModel.SearchValues.Add(searchValue);
                trackingModel.TryTrack();

                // A new TextSearch is built for every search. Its result goes through the same
                // sort-and-show path as filter results.
                List<Article> results = new TextSearch(_telemetryProvider.DatahubLoggerFactory, _telemetryProvider.InstrumentationSource).SearchByText(articles, searchValue);
                await ShowArticles(results);
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        /// <summary>
        /// Handles the filter's ResetArticleSearch event. It closes the details panel and clears
        /// the search box but leaves the result list as it is.
        /// </summary>
        private void ResetArticleSearch()
        {
            try
            {
                _logger.MethodCalled();
                ArticleDetails = null;
                SearchText = "";
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private void ResetTextSearch()
        {
            try
            {
                _logger.MethodCalled();
                if (!string.IsNullOrWhiteSpace(SearchText)) //only raise search event if there was a search because I actually want to look for an article with the full catalog
                {
                    Filter?.ResetSearch();
                }
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private async Task ChangeSortOrder()
        {
            try
            {
                _logger.MethodCalled();
                if (_changingDatabase) // prevent CatSearch from change sorting itself
                {
                    return;
                }

                // Re-sorts _articles, the last result set as it arrived, rather than the order
                // currently shown.
                List<Article> sortedResults = _articleSorter.SortArticles(_articles, SelectedSortDefinition);

                if (ArticleList != null)
                {
                    await ArticleList.ShowArticles(sortedResults);
                }
                ArticleDetails = null;
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private void InvokeDatabaseSelected(SearchTableLocationInformation database)
        {
            try
            {
                _logger.MethodCalled();
                // The flag is set before the event is raised, so ChangeSortOrder ignores sort
                // changes made while subscribers switch the database.
                _changingDatabase = true;
                DatabaseSelected?.Invoke(database);
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }
    }
}
