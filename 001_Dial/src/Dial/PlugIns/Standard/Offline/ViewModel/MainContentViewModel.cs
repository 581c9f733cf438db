using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions.Tracking;
using Dial.PlugIns.Standard.Offline.DataAccess;
using Dial.PlugIns.Standard.Offline.Updater;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dial.PlugIns.Standard.Offline.ViewModel
{
    /// <summary>
    /// The view model for the <see cref="MainContent"/>.
    /// </summary>
    internal class MainContentViewModel : ViewModelBase
    {
        private ArticleSearchViewModel? _articleSearch;
        private readonly LocalizedConfiguration _config;
        private readonly List<SearchTableLocationInformation> _searchTablePaths;
        private readonly ILogger _logger;
        private readonly bool _demoMode;
        private readonly IDatahubTelemetryProvider _telemetryProvider;

        /// <summary>
        /// The view model for the database selection.
        /// </summary>
        public ArticleSearchViewModel? ArticleSearch
        {
            get => _articleSearch;
            set
            {
                _articleSearch = value;
                RaisePropertyChanged(nameof(ArticleSearch));
            }
        }

        /// <summary>
        /// The plug in header.
        /// </summary>
        public ImageSource? Logo { get; set; }

        /// <summary>
        /// Gets or sets the minimum height of the window.
        /// </summary>
        public double MinHeight { get; set; }

        /// <summary>
        /// Gets or sets the height of the header.
        /// </summary>
        public double HeaderHeight { get; set; }

        /// <summary>
        /// Gets or sets the margin of the logo.
        /// </summary>
        public Thickness LogoMargin { get; set; }

        /// <summary>
        /// Gets or sets the logo height.
        /// </summary>
        public double LogoHeight { get; set; }

        /// <summary>
        /// Event to trigger when a database has been selected.
        /// </summary>
        public event Action<SearchTableLocationInformation>? DatabaseSelected;

        /// <summary>
        /// The command is executed if user cliked on logo.
        /// </summary>
        public ICommand? LogoLinkCommand { get; set; }

        /// <summary>
        /// The command is executed if user cliked on about us.
        /// </summary>
        public ICommand? AboutUsCommand { get; set; }

        /// <summary>
        /// The command is executed if user cliked on update.
        /// </summary>
        public ICommand? UpdateCommand { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the hyperlink.
        /// </summary>
        public Visibility AboutLinkVisibility { get; set; }

        /// <summary>
        /// Gets or sets the window title.
        /// </summary>
        public string WindowTitle { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="MainContentViewModel"/> with selected <paramref name="config"/>.
        /// </summary>
        /// <param name="config">The localized configuration.</param>
        public MainContentViewModel(LocalizedConfiguration config, IDatahubTelemetryProvider telemetryProvider, PlugInUpdater? updater, List<SearchTableLocationInformation> searchTablePaths, bool demoMode)
        {
            _demoMode = demoMode;
            WindowTitle = config.ManufacturerDisplayName;
            // The content area always keeps 600 units and the header is added on top. A header
            // height of 80 gives a minimum window height of 680.
            MinHeight = 600 + config.HeaderHeight;
            HeaderHeight = config.HeaderHeight;
            LogoMargin = new Thickness(config.LogoMarginLeft, config.LogoMarginTop, 0, 0);
            LogoHeight = config.LogoHeight;
            // LoadLogo reads only its argument, so it can run before the fields below are
            // assigned.
            LoadLogo(demoMode);
            _config = config;
            _telemetryProvider = telemetryProvider;
            _searchTablePaths = searchTablePaths;
            // The logger comes from the telemetry provider, so this line must follow the
            // assignment of _telemetryProvider.
            _logger = _telemetryProvider.CreateLogger<MainContentViewModel>();

            LogoLinkCommand = new RelayCommand(_ => OpenLink(config.WebsiteLink));
            AboutUsCommand = new RelayCommand(_ => OpenLink(config.AboutPageLink));
            // If no updater is passed, the update command runs but does nothing.
            UpdateCommand = new RelayCommand(_ => updater?.UpdateAll());
            SetAboutLinkVisibility(config);
        }

        private void LoadLogo(bool demoMode)
        {
            if(demoMode)
            {
                // Demo mode loads Config/Logo.png from the folder of the executing assembly, so
                // the demo logo can be swapped without rebuilding.
                var uri = new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, @"Config/Logo.png"));
                Logo = new BitmapImage(uri);
            }
            else
            {
                // nameof(Logo) yields "Logo", so renaming the property also changes the resource
                // path it looks for.
                Logo = new BitmapImage(new Uri($"pack://application:,,,/Resources/Images/{nameof(Logo)}.png"));
            }
        }

        #region Public Methods
        /// <summary>
        /// Initialize the article search view model with the given <paramref name="databaseAccess"/>.
        /// </summary>
        /// <param name="databaseAccess">The database which should be used.</param>
        public void InitializeArticleSearch(DatabaseAccess databaseAccess)
        {
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(InitializeArticleSearch));
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(InitializeArticleSearch), ActivityKind.Internal);
                // Each call builds a new search view model and replaces the current one.
                ArticleSearch = new ArticleSearchViewModel(databaseAccess, _config, _telemetryProvider, _searchTablePaths, _demoMode);
                ArticleSearch.DatabaseSelected += InvokeDatabaseSelected;
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(InitializeArticleSearch));
                // The exception is logged and then rethrown, so the caller still sees the failure.
                throw;
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(InitializeArticleSearch));
            }
        }
        #endregion Public Methods

        #region Private Methods
        private void SetAboutLinkVisibility(LocalizedConfiguration config)
        {
            // The link is hidden when the about link is null, empty or whitespace.
            AboutLinkVisibility = string.IsNullOrWhiteSpace(config.AboutPageLink) == true ? Visibility.Collapsed : Visibility.Visible;
        }
        private void OpenLink(string? url)
        {
            // Exceptions here are logged and not rethrown, so a failed count or launch never
            // reaches the view.
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(OpenLink));
                // A blank URL is neither counted nor opened.
                if (string.IsNullOrWhiteSpace(url) == true)
                {
                    return;
                }

                var offlineTracker = _telemetryProvider.Tracker as SilverOfflineTrackingModelV1;

                offlineTracker.UrlCounter ??= [];
                // The first click on a URL stores 1 and each later click adds one. Three clicks on
                // the same link give a count of 3.
                if (!offlineTracker.UrlCounter.TryAdd(url, 1))
                {
                    offlineTracker.UrlCounter[url]++;
                }

                // The click is tracked before the browser starts, so it is counted even if the
                // launch fails.
                offlineTracker.TryTrack();

                // UseShellExecute must be true on .NET so that the URL opens in the default
                // browser instead of being started as an executable.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(OpenLink));
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(OpenLink));
            }
        }

        private void InvokeDatabaseSelected(SearchTableLocationInformation database)
        {
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(InvokeDatabaseSelected));
                // ArticleSearch is cleared first, which raises PropertyChanged, so the view drops
                // the search before subscribers react to the selection.
                ArticleSearch = null;
                DatabaseSelected?.Invoke(database);
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(InvokeDatabaseSelected));
                throw;
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(InvokeDatabaseSelected));
            }
        }
        #endregion Private Methods
    }
}
