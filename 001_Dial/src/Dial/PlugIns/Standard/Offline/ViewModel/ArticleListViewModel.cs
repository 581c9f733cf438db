/*
 * Turns a list of Article objects into ResultListArticle rows for the result list and selects the
 * first row. From the second load onward it also shows a notification. Its two commands both
 * expect an Article as the parameter. One passes it to DatabaseAccess.SendToRalneren and counts
 * the send in the shared tracking model. The other raises ShowArticle so a subscriber can open the
 * article. Only ShowArticles reads or writes the _loaded flag.
 */
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Backend.ResultList;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions;
using Dial.PlugIns.Standard.Offline.Abstractions.Tracking;
using Dial.PlugIns.Standard.Offline.DataAccess;
using Dial.Datahub.Telemetry.Tracking;
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Input;


namespace Dial.PlugIns.Standard.Offline.ViewModel
{
    internal class ArticleListViewModel : ViewModelBase
    {
        private readonly DatabaseAccess _databaseAccess;
        private readonly IDatahubTelemetryProvider _telemetryProvider;
        private readonly ILogger _logger;
        private readonly ArticleToResultListArticleConverter _articleConverter;
        /// <summary>
        /// Stays false until one ShowArticles call gets past the conversion. After that, every
        /// later call makes the notification visible.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Raised by ViewArticle with the Article given to the command. With no subscriber, the
        /// null-conditional call does nothing.
        /// </summary>
        public event Action<Article>? ShowArticle;

        private Visibility _notificationVisibility = Visibility.Collapsed;

        public Visibility NotificationVisibility
        {
            get => _notificationVisibility;
            set
            {
                _notificationVisibility = value;
                RaisePropertyChanged(nameof(NotificationVisibility));
            }
        }


        public ICommand SendToRalnerenCommand { get; set; }
        public ICommand ViewArticleCommand { get; set; }


        private IEnumerable<ResultListArticle> _articles = [];
        public IEnumerable<ResultListArticle> Articles 
        {
            get => _articles;
            set
            {
                _articles = value;
                RaisePropertyChanged(nameof(Articles));
            } 
        }


        /// <summary>
        /// Starts as an empty ResultListArticle rather than null. It keeps its last value when a
        /// new result list is empty, because ShowArticles only reassigns it when there is at least
        /// one row.
        /// </summary>
        private ResultListArticle? _selectedItem = new();
        public ResultListArticle? SelectedItem
        {
            get => _selectedItem;
            set 
            { 
              _selectedItem = value;
              RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public ArticleListViewModel(DatabaseAccess databaseAccess, IDatahubTelemetryProvider telemetryProvider)
        {
            _databaseAccess = databaseAccess;
            _telemetryProvider = telemetryProvider;
            _logger = telemetryProvider.CreateLogger<ArticleListViewModel>();
            _articleConverter = new(telemetryProvider.DatahubLoggerFactory, telemetryProvider.InstrumentationSource);

            SendToRalnerenCommand = new RelayCommand(SendToRalneren);
            ViewArticleCommand = new RelayCommand(ViewArticle);
        }

        public async Task ShowArticles(List<Article> articles)
        {
            try
            {
                _logger.MethodCalled();
                // The conversion runs on a thread-pool task. ToList forces it to finish there, so
                // the bound view does not rerun ConvertArticle each time it enumerates Articles.
                Articles = await Task.Run(() => articles.Select(article => _articleConverter.ConvertArticle(article)).ToList());
                
                if(Articles.Any())
                {
                    SelectedItem = Articles.First();
                }

                if (_loaded)
                {
                    NotificationVisibility = Visibility.Visible; // this prevents the notification appearing on every first search after opening the cat database
                }
                _loaded = true;
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
            }
            finally
            {
                _logger.MethodFinished();
            }

        }

        /// <summary>
        /// Acts only when the command parameter is an Article. Any other value, including null,
        /// does nothing.
        /// </summary>
        private void SendToRalneren(object value)
        {
            try
            {
                _logger.MethodCalled();
                if (value is Article article)
                {
                    _databaseAccess.SendToRalneren(article);

                    // The cast throws InvalidCastException if the tracker is another type. By then
                    // the article has already been sent, and the catch below only logs the error.
                    SilverOfflineTrackingModelV1 trackingModel = (SilverOfflineTrackingModelV1)_telemetryProvider.Tracker;
                    trackingModel.SendToRalnerenCounter ??= [];
                    // The counter key is the name and number joined by an underscore. The first
                    // send of name A, number 7 adds A_7 with 1, and each later send raises it to
                    // 2, 3 and so on.
                    if (!trackingModel.SendToRalnerenCounter.TryAdd($"{article.Name}_{article.Number}", 1))
                    {
                        trackingModel.SendToRalnerenCounter[$"{article.Name}_{article.Number}"]++;
                    }

                    trackingModel.TryTrack();
                }
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
            }
            finally
            {
                _logger.MethodFinished();
            }
        }


        private void ViewArticle(object value)
        {
            if (value is Article article)
            {
                InvokeShowArticle(article);
            }
        }


        private void InvokeShowArticle(Article article)
        {
            ShowArticle?.Invoke(article);
        }
    }
}
