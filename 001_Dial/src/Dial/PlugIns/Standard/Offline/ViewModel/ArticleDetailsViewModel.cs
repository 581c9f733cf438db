/*
 * Holds one article for the details view. The short constructor builds a default
 * ArticleDetailsGenerator and chains to the longer one, which sets up the Exporter, the commands,
 * the export-button visibilities from configuration, and the detail table. Each command hands off
 * to database access or the Exporter. Sending, IES XML and datasheet then go through
 * TrackArticleAction, which raises a per-article counter on the telemetry tracker and asks it to
 * track. Back only raises Close, for whoever hosts the view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Backend.Abstractions.ArticleDetails;
using Dial.PlugIns.Backend.ArticleDetails;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions;
using Dial.PlugIns.Standard.Offline.Abstractions.Tracking;
using Dial.PlugIns.Standard.Offline.Export;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Standard.Offline.ViewModel
{
   /// <summary>
   /// Shows one article and runs its Ralneren send and exports, counting sends, IES XML and datasheet
   /// exports per article.
   /// </summary>
   public class ArticleDetailsViewModel : ViewModelBase
   {
      private readonly IDatabaseAccess? _databaseAccess;
      private readonly IDatahubTelemetryProvider _telemetryProvider;
      private readonly ILogger _logger;
      private readonly Exporter _exporter;

      // ReSharper disable once UnusedMember.Global
      // Needed because RALTEVAN is the Master
      public event Action? Close;

      public ICommand BackCommand { get; set; }
      public ICommand SendToRalnerenCommand { get; set; }
      public ICommand ExportPhotometryCommand { get; set; }
      public ICommand ExportIesXmlCommand { get; set; }
      public ICommand ExportDataSheetCommand { get; set; }
      public Visibility ExportIesXmlVisibility { get; set; }
      public Visibility ExportPhotometryVisibility { get; set; }
      public Visibility ExportPdfVisibility { get; set; }

      public Article Article { get; set; }
      public Dictionary<string, string> ArticleDetails { get; set; }

      // ReSharper disable once UnusedMember.Global
      // Usage in view
      public ArticleDetailsViewModel(
         IDatabaseAccess databaseAccess,
         Article article,
         LocalizedConfiguration config,
         IDatahubTelemetryProvider telemetryProvider,
         bool demoMode)
         : this(databaseAccess, article, config, telemetryProvider,
            new ArticleDetailsGenerator(telemetryProvider.DatahubLoggerFactory, telemetryProvider.InstrumentationSource),
            demoMode)
      { }

      /// <summary>
      /// This overload lets callers supply the IArticleDetailsGenerator, while the other one builds
      /// it from the telemetry provider's logger factory and instrumentation source.
      /// </summary>
      public ArticleDetailsViewModel(
         IDatabaseAccess databaseAccess,
         Article article,
         LocalizedConfiguration config,
         IDatahubTelemetryProvider telemetryProvider,
         IArticleDetailsGenerator articleDetailsGenerator,
         bool demoMode)
      {
         _databaseAccess = databaseAccess;
         _telemetryProvider = telemetryProvider;
         _logger = _telemetryProvider.CreateLogger<ArticleDetailsViewModel>();

         // Failures here are logged and swallowed, so a partly built instance can result. If
         // GetArticleDetails throws, the commands and visibilities are set but ArticleDetails
         // stays null. If the Exporter throws, nothing after it is assigned.
         try
         {
            CommonLogMessages.MethodCalled(_logger);
            _exporter = new Exporter(databaseAccess, config, telemetryProvider, demoMode);
            Article = article;

            InitializeCommands();
            // The IES XML button needs the config to opt in, while photometry and PDF show unless
            // they are disabled. Collapsed buttons take no layout space.
            ExportIesXmlVisibility = config.IsUsingUniXmlExport ? Visibility.Visible : Visibility.Collapsed;
            ExportPhotometryVisibility = config.PhotometryExportDisabled ? Visibility.Collapsed : Visibility.Visible;
            ExportPdfVisibility = config.PdfExportDisabled ? Visibility.Collapsed : Visibility.Visible;

            ArticleDetails = articleDetailsGenerator.GetArticleDetails(Article, config);
         }
         catch (Exception ex)
         {
            CommonLogMessages.UnhandledException(_logger, ex);
         }
         finally
         {
            CommonLogMessages.MethodFinished(_logger);
         }
      }

      private void InitializeCommands()
      {
         // Every command ignores its parameter and has no predicate, so all of them are always
         // enabled.
         BackCommand = new RelayCommand(x => InvokeClose());
         SendToRalnerenCommand = new RelayCommand(param => SendToRalneren());
         ExportPhotometryCommand = new RelayCommand(param => ExportPhotometry());
         ExportIesXmlCommand = new RelayCommand(param => ExportIesXml());
         ExportDataSheetCommand = new RelayCommand(param => ExportDatasheet());
      }

      private void SendToRalneren()
      {
         // The send runs before tracking, so a send that throws counts nothing and the exception
         // leaves the command.
         _databaseAccess?.SendToRalneren(Article);

         TrackArticleAction(t =>
         {
            t.SendToRalnerenCounter ??= new Dictionary<string, long>();
         }, t => t.SendToRalnerenCounter);
      }

      private void ExportPhotometry()
      {
         // Photometry exports do not go through TrackArticleAction, so they are not counted.
         _exporter?.ExportPhotometry(Article);
      }

      private void ExportIesXml()
      {
         _exporter?.ExportIesXml(Article);

         TrackArticleAction(t =>
         {
            t.ExportIesXmlCounter ??= new Dictionary<string, long>();
         }, t => t.ExportIesXmlCounter);
      }

      private void ExportDatasheet()
      {
         _exporter?.ExportDatasheet(Article);

         TrackArticleAction(t =>
         {
            t.ExportDatasheetCounter ??= new Dictionary<string, long>();
         }, t => t.ExportDatasheetCounter);
      }

      /// <summary>
      /// initialize makes sure the chosen counter dictionary exists, and getCounter then reads it.
      /// The null-forgiving read relies on that order.
      /// </summary>
      private void TrackArticleAction(Action<SilverOfflineTrackingModelV1> initialize,
                                      Func<SilverOfflineTrackingModelV1, Dictionary<string, long>?> getCounter)
      {
         // If the tracker is not a SilverOfflineTrackingModelV1, nothing is counted and TryTrack
         // is not called.
         if (_telemetryProvider.Tracker is not SilverOfflineTrackingModelV1 t) return;

         initialize(t);

         var dict = getCounter(t)!;

         // The key joins name and number with '_'. For an article named "Lamp" with number 42, the
         // first action adds "Lamp_42" = 1 and the next one raises it to 2. Articles with equal
         // name and number share one counter.
         if (!dict.TryAdd(Article.Name + '_' + Article.Number, 1))
            dict[Article.Name + '_' + Article.Number]++;

         // TryTrack is asked after every single increment, not in batches.
         t.TryTrack();
      }

      private void InvokeClose()
      {
         // Only BackCommand raises Close, and it does nothing when no host has subscribed.
         Close?.Invoke();
      }
   }
}
