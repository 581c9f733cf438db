/*
 * Builds the plug-in's main window around a MainContentViewModel, which becomes the DataContext
 * and whose database selection is passed on through the window's own DatabaseSelected event. The
 * constructor creates and wires the view model before InitializeComponent, so XAML bindings find
 * it, and then shows the window. LoadArticleSearch moves article-search setup onto the window's
 * dispatcher thread under a wait cursor. It logs the call, any exception and the finish, and never
 * rethrows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Controller;
using Dial.PlugIns.Standard.Offline.DataAccess;
using Dial.PlugIns.Standard.Offline.Updater;
using Dial.PlugIns.Standard.Offline.View;
using Dial.PlugIns.Standard.Offline.ViewModel;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Standard.Offline
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
   public partial class MainWindow
   {
      private readonly MainContentViewModel _mcvm;
      private readonly ILogger _logger;

      public MainWindow(
         LocalizedConfiguration config,
         IDatahubTelemetryProvider telemetryProvider,
         LanguageController languageController,
         PlugInUpdater updater,
         List<SearchTableLocationInformation> searchTablePaths,
         bool demoMode)
      {
         _logger = telemetryProvider.CreateLogger<MainWindow>();
         _mcvm = new MainContentViewModel(config, telemetryProvider, updater, searchTablePaths, demoMode);
         // The view model's selection is forwarded through InvokeDatabaseSelected, so outside code
         // subscribes to the window and not to the view model.
         _mcvm.DatabaseSelected += InvokeDatabaseSelected;
         DataContext = _mcvm;

         // Only language id 2052 replaces the font family; every other id keeps the font from XAML
         // or the default.
         if (languageController.LanguageId == 2052)
            FontFamily = new FontFamily("Microsoft YaHei");

         InitializeComponent();
         // Constructing the window also displays it, so callers need no separate Show call.
         Show();
      }

      public event Action<SearchTableLocationInformation>? DatabaseSelected;

      private void InvokeDatabaseSelected(SearchTableLocationInformation database)
      {
         // With no subscriber the selection is dropped without error.
         DatabaseSelected?.Invoke(database);
      }

      public void LoadArticleSearch(
         DatabaseAccess databaseAccess)
      {
         try
         {
            CommonLogMessages.MethodCalled(_logger, nameof(LoadArticleSearch));

            // Dispatcher.Invoke blocks until the UI thread has run the delegate, so this method
            // can be called from a background thread. An exception inside the delegate is rethrown
            // here and then logged below.
            Dispatcher.Invoke(() =>
            {
               // Disposing the WaitCursor restores the previous cursor even when
               // InitializeArticleSearch throws.
               using (new WaitCursor())
                  _mcvm.InitializeArticleSearch(databaseAccess);
            });
         }
         catch (Exception ex)
         {
            CommonLogMessages.UnhandledException(_logger, ex, nameof(LoadArticleSearch));
         }
         finally
         {
            CommonLogMessages.MethodFinished(_logger, nameof(LoadArticleSearch));
         }
      }
   }
}
