/*
 * Keeps the filter panel's state and turns it into search criteria that FilterService applies to
 * all articles of the catalogue access. LoadOptions rebuilds the option lists, single-choice lists
 * and range sliders from the selected region's articles. Each option and slider holds ApplyFilter
 * as its change callback, so a single click filters again and raises ShowResult. The _updating
 * flag lets ResetFilters clear everything with one filter at the end instead of one per change. A
 * region change reloads options and filters, a catalogue change only raises DatabaseSelected, and
 * ResetSearch also raises ResetArticleSearch.
 */
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Backend.ArticleSearch.Filter;
using Dial.PlugIns.Backend.ArticleSearch.Queries;
using Dial.PlugIns.Backend.ArticleSearch.Queries.Article;
using Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;
using Dial.PlugIns.Models;
using Dial.PlugIns.Models.Enums;
using Dial.PlugIns.Models.Filter;
using Dial.PlugIns.Standard.Offline.DataAccess;
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Input;

namespace Dial.PlugIns.Standard.Offline.ViewModel
{
    /// <summary>
    /// The filter panel: catalogue and region selection, the option lists and range sliders of the
    /// search criteria. Every change filters the articles of the loaded catalogues and raises
    /// ShowResult with the articles that pass.
    /// </summary>
    internal class FilterViewModel : ViewModelBase
    {
        /// <summary>
        /// The entry of the single-choice lists that selects nothing; the filters ignore it.
        /// </summary>
        private const string NoSelection = "-";

        /// <summary>
        /// Supplies the articles, regions and current catalogue name; every filter runs over its
        /// full Articles list.
        /// </summary>
        private readonly DatabaseAccess _databaseAccess;
        private readonly ILogger _logger;
        /// <summary>
        /// Both the region-only list and the full filter go through this service.
        /// </summary>
        private readonly FilterService _filterService;

        /// <summary>
        /// Set while selections are changed in bulk, so that they filter once at the end.
        /// </summary>
        private bool _updating;

        /// <summary>
        /// Raised with every filter result, an empty list included; never raised when filtering
        /// throws.
        /// </summary>
        public event Action<List<Article>>? ShowResult;
        public event Action? ResetArticleSearch;
        /// <summary>
        /// Raised only by the SelectedDatabase setter, never during construction.
        /// </summary>
        public event Action<SearchTableLocationInformation>? DatabaseSelected;

        public ICommand ResetCommand { get; }

        public string Group1DisplayName { get; }
        public string Group2DisplayName { get; }

        public List<SearchTableLocationInformation> Databases { get; }

        /// <summary>
        /// Catalogues are switched only when one catalogue is loaded at a time.
        /// </summary>
        public Visibility DatabaseSelectionVisibility { get; }

        /// <summary>
        /// Assigned directly in the constructor, so the initial catalogue raises no
        /// DatabaseSelected.
        /// </summary>
        private SearchTableLocationInformation? _selectedDatabase;
        public SearchTableLocationInformation? SelectedDatabase
        {
            get => _selectedDatabase;
            set
            {
                // Null and the current value are ignored. Options and results are not touched
                // here; that is left to whoever handles DatabaseSelected.
                if (value == null || value == _selectedDatabase)
                {
                    return;
                }

                _selectedDatabase = value;
                RaisePropertyChanged(nameof(SelectedDatabase));
                DatabaseSelected?.Invoke(value);
            }
        }

        public List<string> Regions { get; }

        private string _selectedRegion = string.Empty;
        public string SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                // Null is ignored; choosing the same region again still saves, reloads the options
                // and filters, as there is no equality check.
                if (value == null)
                {
                    return;
                }

                _selectedRegion = value;
                RaisePropertyChanged(nameof(SelectedRegion));
                // Saved at once so the constructor can restore this region next time, if the
                // catalogue still has it.
                Properties.Settings.Default.LastRegion = _selectedRegion;
                Properties.Settings.Default.Save();

                // The options offered are those of the region's articles.
                LoadOptions();
                // LoadOptions has just replaced every option with unselected ones, so this shows
                // the region's articles with no other criterion set.
                ApplyFilter();
            }
        }

        public List<Option<string>> Group1 { get; private set; } = [];
        public List<Option<string>> Group2 { get; private set; } = [];
        public List<Option<string>> ProductTypes { get; private set; } = [];
        public List<Option<string>> Applications { get; private set; } = [];
        public List<Option<string>> MountingTypes { get; private set; } = [];
        public List<Option<string>> LightDistributions { get; private set; } = [];
        public List<Option<string>> LightDistributionTypes { get; private set; } = [];
        public List<Option<string>> Shapes { get; private set; } = [];
        public List<Option<string>> Labels { get; private set; } = [];
        public List<Option<string>> LampTypes { get; private set; } = [];
        public List<Option<string>> Sockets { get; private set; } = [];
        public List<Option<string>> EmergencyPowerSupplies { get; private set; } = [];
        /// <summary>
        /// Each option carries a property and its text; only the property goes into the criteria.
        /// </summary>
        public List<Option<KeyValuePair<EmergencyLightingProperty, string>>> EmergencyLighting { get; private set; } = [];

        /// <summary>
        /// Single-choice lists whose first entry is always NoSelection.
        /// </summary>
        public List<string> LightColours { get; private set; } = [];
        public List<string> Ips { get; private set; } = [];
        public List<string> Iks { get; private set; } = [];

        private string _selectedLightColour = NoSelection;
        public string SelectedLightColour
        {
            get => _selectedLightColour;
            set => SetSelection(ref _selectedLightColour, value, nameof(SelectedLightColour));
        }

        private string _selectedIp = NoSelection;
        public string SelectedIp
        {
            get => _selectedIp;
            set => SetSelection(ref _selectedIp, value, nameof(SelectedIp));
        }

        private string _selectedIk = NoSelection;
        public string SelectedIk
        {
            get => _selectedIk;
            set => SetSelection(ref _selectedIk, value, nameof(SelectedIk));
        }

        /// <summary>
        /// Assigned by LoadOptions, which the constructor calls before anything reads them.
        /// </summary>
        public RangeOption Flux { get; private set; }
        public RangeOption Power { get; private set; }

        public FilterViewModel(DatabaseAccess databaseAccess, LocalizedConfiguration config, List<SearchTableLocationInformation> searchTablePaths, IDatahubTelemetryProvider telemetryProvider)
        {
            _databaseAccess = databaseAccess;
            _logger = telemetryProvider.CreateLogger<FilterViewModel>();
            _filterService = new FilterService(telemetryProvider.DatahubLoggerFactory, telemetryProvider.InstrumentationSource);

            ResetCommand = new RelayCommand(_ => ResetSearch());
            Group1DisplayName = config.Group1DisplayName;
            Group2DisplayName = config.Group2DisplayName;

            Databases = searchTablePaths;
            // Three catalogues without comprehensive search show the selector; a single catalogue,
            // or comprehensive search, hides it.
            DatabaseSelectionVisibility = !config.ComprehensiveSearch && searchTablePaths.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            // Null when no listed catalogue has the current internal name.
            _selectedDatabase = searchTablePaths.FirstOrDefault(x => x.DatabaseInternalName == databaseAccess.DatabaseInternalName);

            Regions = databaseAccess.Regions.Select(r => r.Name).OrderBy(x => x).ToList();
            var lastRegion = Properties.Settings.Default.LastRegion;
            // The saved region is restored only if this catalogue still has it; otherwise the
            // first region by name, or empty when there are none.
            _selectedRegion = Regions.Contains(lastRegion) ? lastRegion : Regions.FirstOrDefault() ?? string.Empty;

            // LoadOptions rethrows, so a failure here fails the constructor.
            LoadOptions();

            // The owner subscribes to ShowResult after construction, so the first result follows
            // once the current dispatcher work is done.
            Application.Current?.Dispatcher.BeginInvoke(ApplyFilter);
        }

        /// <summary>
        /// The articles of the selected region, with no other criterion applied.
        /// </summary>
        public List<Article> GetArticlesFromSelectedRegion()
        {
            // Also the source for LoadOptions, so only the region's articles decide which options
            // are offered.
            return _filterService.FilterArticles(_databaseAccess.Articles, new SearchCriteria { Region = SelectedRegion });
        }

        /// <summary>
        /// Clears every criterion but the region; shows the articles of the region if asked.
        /// </summary>
        public void ResetFilters(bool showResult)
        {
            try
            {
                _logger.MethodCalled();
                // Every setter below would call ApplyFilter; the flag turns those calls into
                // no-ops.
                _updating = true;
                // Concat<IOption> lets lists of two different Option types be cleared in one loop;
                // only options that were selected raise a change.
                foreach (var option in StringOptions().SelectMany(x => x).Concat<IOption>(EmergencyLighting))
                {
                    option.IsSelected = false;
                }

                SelectedLightColour = NoSelection;
                SelectedIp = NoSelection;
                SelectedIk = NoSelection;
                // Reset puts both ends back at the limits, so GetSelectedRange returns null
                // afterwards.
                Flux.Reset();
                Power.Reset();
            }
            finally
            {
                // Cleared in finally so a throwing setter cannot leave filtering switched off.
                _updating = false;
                _logger.MethodFinished();
            }

            // With showResult false nothing is raised, and the last shown result stays until the
            // next filter.
            if (showResult)
            {
                ApplyFilter();
            }
        }

        /// <summary>
        /// Back to the whole catalogue of the region: the criteria and the text search are reset.
        /// </summary>
        public void ResetSearch()
        {
            // Filters are cleared and the result shown before subscribers reset the text search.
            ResetFilters(true);
            ResetArticleSearch?.Invoke();
        }

        private void LoadOptions()
        {
            try
            {
                _logger.MethodCalled();
                // Lists are built from all the region's articles, not from the current filter
                // result.
                var articles = GetArticlesFromSelectedRegion();

                Group1 = CreateOptions(new GroupNameQuery(1), articles);
                Group2 = CreateOptions(new GroupNameQuery(2), articles);
                ProductTypes = CreateOptions(new ProductTypeQuery(), articles);
                Applications = CreateOptions(new ApplicationQuery(), articles);
                MountingTypes = CreateOptions(new MountingTypesQuery(), articles);
                LightDistributions = CreateOptions(new DcLightDistributionQuery(), articles);
                LightDistributionTypes = CreateOptions(new LumDistTypeQuery(), articles);
                Shapes = CreateOptions(new DcShapeQuery(), articles);
                Labels = CreateOptions(new LabelQuery(), articles);
                LampTypes = CreateOptions(new LampTypeQuery(), articles);
                Sockets = CreateOptions(new SocketQuery(), articles);
                EmergencyPowerSupplies = CreateOptions(new EmergencyLightingPowerSupplyQuery(), articles);
                // The option shows the property's text and holds the whole pair; like the string
                // options, it filters again on change.
                EmergencyLighting = new EmergencyLightingQuery().Fetch(articles)
                    .Select(x => new Option<KeyValuePair<EmergencyLightingProperty, string>>(x, x.Value, ApplyFilter)).ToList();

                // Light colours are sorted, IP values keep the query's order, and IK values get
                // the IK prefix, so a fetched 10 is shown and sent in the criteria as IK10.
                LightColours = [NoSelection, .. new LightColourQuery().Fetch(articles).OrderBy(x => x)];
                Ips = [NoSelection, .. new IpQuery().Fetch(articles)];
                Iks = [NoSelection, .. new IkQuery().Fetch(articles).Select(x => "IK" + x)];
                // The fields are set directly so this reset does not filter once per list; the
                // region setter filters once afterwards.
                _selectedLightColour = NoSelection;
                _selectedIp = NoSelection;
                _selectedIk = NoSelection;

                // New sliders start at their limits and so add no criterion.
                Flux = new RangeOption(new ArticleFluxQuery().Fetch(articles), ApplyFilter);
                Power = new RangeOption(new ArticlePowerQuery().Fetch(articles), ApplyFilter);

                // Every list is new, so every binding reads again.
                RaisePropertyChanged(string.Empty);
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so the constructor or the region setter fails with it.
                _logger.UnhandledException(ex);
                throw;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private List<Option<string>> CreateOptions(IQuery<string> query, List<Article> articles)
        {
            // Each fetched value becomes an unselected option that shows its own text.
            return query.Fetch(articles).Select(x => new Option<string>(x, x, ApplyFilter)).ToList();
        }

        private IEnumerable<List<Option<string>>> StringOptions()
        {
            // Every multiple-choice string list; ResetFilters clears only the lists named here.
            return [Group1, Group2, ProductTypes, Applications, MountingTypes, LightDistributions, LightDistributionTypes, Shapes, Labels, LampTypes, Sockets, EmergencyPowerSupplies];
        }

        private void SetSelection(ref string field, string value, string propertyName)
        {
            // Null becomes NoSelection. With no equality check, setting the same value filters
            // again unless _updating is set.
            field = value ?? NoSelection;
            RaisePropertyChanged(propertyName);
            ApplyFilter();
        }

        private SearchCriteria GetSearchCriteria()
        {
            // With nothing chosen, the criteria hold the region, empty lists, NoSelection strings
            // and null ranges.
            return new SearchCriteria
            {
                Region = SelectedRegion,
                Group1 = Selected(Group1),
                Group2 = Selected(Group2),
                ProductType = Selected(ProductTypes),
                Application = Selected(Applications),
                MountingType = Selected(MountingTypes),
                DcLightDistribution = Selected(LightDistributions),
                LightDistributionType = Selected(LightDistributionTypes),
                Shape = Selected(Shapes),
                Label = Selected(Labels),
                LampType = Selected(LampTypes),
                Socket = Selected(Sockets),
                EmergencyPowerSupply = Selected(EmergencyPowerSupplies),
                EmergencyLightingProperties = EmergencyLighting.Where(x => x.IsSelected).Select(x => x.Value.Key).ToList(),
                LightColour = SelectedLightColour,
                Ip = SelectedIp,
                Ik = SelectedIk,
                TotalFlux = Flux.GetSelectedRange(),
                TotalPower = Power.GetSelectedRange(),
            };
        }

        private static List<string> Selected(List<Option<string>> options)
        {
            // The values of the ticked options, in list order.
            return options.Where(x => x.IsSelected).Select(x => x.Value).ToList();
        }

        private void ApplyFilter()
        {
            // Set only during ResetFilters, which filters once itself if asked.
            if (_updating)
            {
                return;
            }

            try
            {
                _logger.MethodCalled();
                // Runs over all the catalogue's articles; the region is just one of the criteria.
                ShowResult?.Invoke(_filterService.FilterArticles(_databaseAccess.Articles, GetSearchCriteria()));
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so subscribers keep the previous result.
                _logger.UnhandledException(ex);
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        /// <summary>
        /// Lets ResetFilters clear options whatever their value type.
        /// </summary>
        internal interface IOption
        {
            bool IsSelected { get; set; }
        }

        /// <summary>
        /// One choice of a multiple-choice list; a change of IsSelected filters again.
        /// </summary>
        internal class Option<T>(T value, string name, Action changed) : ViewModelBase, IOption
        {
            private bool _isSelected;

            public T Value { get; } = value;
            public string Name { get; } = name;

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    // Only a real change notifies and filters, so clearing an option that is
                    // already unticked does nothing.
                    if (_isSelected == value)
                    {
                        return;
                    }

                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                    // The callback is the owning view model's ApplyFilter.
                    changed();
                }
            }
        }

        /// <summary>
        /// A range slider over the values the articles have. Only a range narrower than all of
        /// them is a criterion.
        /// </summary>
        internal class RangeOption : ViewModelBase
        {
            private readonly Action _changed;
            private double _lowerValue;
            private double _upperValue;

            public RangeOption(IReadOnlyCollection<double> values, Action changed)
            {
                _changed = changed;
                // Floor and ceiling round the limits out to whole numbers: fluxes 812.4 and 3050.2
                // give 812 to 3051. With no values both limits are 0.
                Minimum = values.Count > 0 ? Math.Floor(values.Min()) : 0;
                Maximum = values.Count > 0 ? Math.Ceiling(values.Max()) : 0;
                _lowerValue = Minimum;
                _upperValue = Maximum;
            }

            public double Minimum { get; }
            public double Maximum { get; }

            public double LowerValue
            {
                get => _lowerValue;
                set => SetValue(ref _lowerValue, value, nameof(LowerValue));
            }

            public double UpperValue
            {
                get => _upperValue;
                set => SetValue(ref _upperValue, value, nameof(UpperValue));
            }

            public void Reset()
            {
                // Each assignment that changes a value calls the callback, so a reset outside
                // _updating may filter twice.
                LowerValue = Minimum;
                UpperValue = Maximum;
            }

            public Range<double>? GetSelectedRange()
            {
                // With limits 812 to 3051, moving the lower end to 1000 gives the range 1000 to
                // 3051; both ends at the limits give null.
                return LowerValue > Minimum || UpperValue < Maximum
                    ? new Range<double> { Min = LowerValue, Max = UpperValue }
                    : null;
            }

            private void SetValue(ref double field, double value, string propertyName)
            {
                // Unchanged values are skipped, so dragging back to the same value neither
                // notifies nor filters.
                if (field.Equals(value))
                {
                    return;
                }

                field = value;
                RaisePropertyChanged(propertyName);
                _changed();
            }
        }
    }
}
