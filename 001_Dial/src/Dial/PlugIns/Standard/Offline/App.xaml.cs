/*
 * Starts the offline catalogue as a WPF application, with telemetry and usage tracking around
 * every step. The constructor reads and localizes the configuration, sets up telemetry and creates
 * the splash screen. On startup the licence is checked, the databases are located and filtered,
 * and data access is initialized. The main window is built only when data access raises
 * ArticlesRead; after that the same event refreshes the existing window's search. Settings carry
 * the chosen database and instance ids from one run to the next, and exit records the session
 * length and sends the tracking data.
 */
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.Datahub.Telemetry.Abstractions.Enums;
using Dial.Datahub.Telemetry.Abstractions.Interfaces;
using Dial.Datahub.Telemetry.Client;
using Dial.PlugIns.Backend;
using Dial.PlugIns.Backend.Configuration;
using Dial.PlugIns.Backend.PathFinding;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions.Tracking;
using Dial.PlugIns.Models.Enums;
using Dial.PlugIns.Standard.Offline.Controller;
using Dial.PlugIns.Standard.Offline.DataAccess;
using Dial.PlugIns.Standard.Offline.LicenseHandling;
using Dial.PlugIns.Standard.Offline.Resources;
using Dial.PlugIns.Standard.Offline.Services;
using Dial.PlugIns.Standard.Offline.Updater;
using Dial.PlugIns.Standard.Offline.View;
using Dial.Datahub.Telemetry.Tracking;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Standard.Offline;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
	/// <summary>
	/// Decides the language id that is used to localize the configuration, to search for tables and
	/// to build the main window.
	/// </summary>
	private readonly LanguageController _languageController;
    private ILogger? _logger;
	private DatabaseAccess? _databaseAccess;
	private PlugInUpdater? _updater;

	private readonly LocalizedConfiguration _config;

	/// <summary>
	/// Only the databases whose catalogue has at least one luminaire; these feed data access and
	/// the main window.
	/// </summary>
	private List<SearchTableLocationInformation> _searchTablePaths = new();
	/// <summary>
	/// Every located database, including ones without articles; only the updater receives this full
	/// list.
	/// </summary>
	private List<SearchTableLocationInformation> _searchTablePathsAll = new();

	private readonly View.SplashScreen _splashScreen;
	private MainWindow? _mainWindow;
	private readonly IDatahubTelemetryProvider _telemetryProvider;
	/// <summary>
	/// Created in SetupDatahubTelemetry, so it is set before App_OnStartup uses it with the
	/// null-forgiving operator.
	/// </summary>
	private Counter<long>? _licenseCheckFailed;
	private Histogram<double>? _splashDuration;

	private const bool DemoMode = false;

	public App()
	{
		var configurationReader = new ConfigurationReader();
		var rawConfig = configurationReader.ReadConfiguration(Resource.Configuration);
        // Must run first: besides the provider, it sets _logger, both instruments and the tracker
        // ids that the rest of the constructor and the startup handler rely on.
        _telemetryProvider = SetupDatahubTelemetry(rawConfig);

        _telemetryProvider.CommonApplicationMeters.Active.Add(1);
        _telemetryProvider.CommonApplicationMeters.Started.Add(1, [
	        new("application.opk", rawConfig.ManufacturerOpkName),
	        new("application.dcf", rawConfig.DcfGuid)
        ]);

        _telemetryProvider.CommonApplicationMeters.Country.Add(1, new KeyValuePair<string, object?>("country", RegionInfo.CurrentRegion.TwoLetterISORegionName));

        // The language must be known before LocalizeConfiguration below, because the configuration
        // is localized for this language id.
        _languageController = new LanguageController(rawConfig.SupportedLanguages, Environment.GetCommandLineArgs(), false, _telemetryProvider);
        _telemetryProvider.CommonApplicationMeters.Language.Add(1, new KeyValuePair<string, object?>("lcid", _languageController.LanguageId));

        _config = configurationReader.LocalizeConfiguration(rawConfig, _languageController.LanguageId);

        // The null-forgiving cast expects the provider's tracker to be the model created in
        // SetupDatahubTelemetry; the localized configuration is attached before tracking again.
        var silverTracker = (_telemetryProvider.Tracker as SilverOfflineTrackingModelV1)!;
        silverTracker.LocalizedConfiguration = _config;
        silverTracker.TryTrack();

        // Replaced by InitializeDataAccess during startup, which also subscribes to its
        // ArticlesRead event.
        _databaseAccess = DatabaseAccess.GetInstance(_telemetryProvider);

        _splashScreen = new View.SplashScreen(false);
	}

	#region App lifecycle

	private void App_OnStartup(object sender, StartupEventArgs e)
	{
		try
		{
			_logger.MethodCalled();
			using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity();

            _splashScreen.Show();

			var licenseChecker = new LicenseChecker(new MessageBoxService(), _telemetryProvider, _config);
			// Both checks run before anything is shown beyond the splash screen, and both results
			// are computed so the counter can record which one failed.
			var manufacturerHasNoValidLicense = !licenseChecker.ManufacturerHasValidLicense();
			var catalogueCantBeUsedInCurrentCountry = !licenseChecker.CatalogueCanBeUsedInCurrentCountry();

			if (manufacturerHasNoValidLicense || catalogueCantBeUsedInCurrentCountry)
			{
				_licenseCheckFailed!.Add(1, [
					new("manufacturerLicenseNotValid", manufacturerHasNoValidLicense), 
					new("catalogueCantBeUsedInCurrentCountry", catalogueCantBeUsedInCurrentCountry)
				]);
				
				// Ends the process at once with exit code 1, so none of the loading below runs
				// when either check fails.
				Environment.Exit(1);
			}
			
			// Fills both table lists, and InitializeDataAccess reads the filtered list, so this
			// call has to come first.
			GetSearchTablePaths(_config.ManufacturerOpkName);
			InitializeDataAccess();

			// The updater is given the unfiltered list, so databases without articles are still
			// checked for updates.
			_updater = new PlugInUpdater(_telemetryProvider, _searchTablePathsAll, _config.ManufacturerOpkName);
			_updater.CheckForUpdates();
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

	private void App_OnExit(object sender, ExitEventArgs e)
	{
		try
		{
			_logger.MethodCalled();

			// The export paths are cleared before saving, so a later run does not start with them;
			// only LastDatabase and the instance ids remain saved across runs.
			Dial.PlugIns.Standard.Offline.Properties.Settings.Default.ExportPathIesXmls = String.Empty;
            Dial.PlugIns.Standard.Offline.Properties.Settings.Default.ExportPathPhotometries = String.Empty;
            Dial.PlugIns.Standard.Offline.Properties.Settings.Default.Save();

            var utcNow = DateTime.UtcNow;
            // StartedAt was set in SetupDatahubTelemetry, so this records the whole session length
            // in seconds.
            _telemetryProvider.CommonApplicationMeters.ActiveDuration.Record((utcNow - _telemetryProvider.Tracker.StartedAt)!.Value.TotalSeconds);

            if (_telemetryProvider.Tracker is SilverOfflineTrackingModelV1 silverTracker)
            {
	            silverTracker.FinishedAt = utcNow;
	            silverTracker.TryTrack();
	            silverTracker.TrySend();
            }
		}
		catch (Exception ex)
		{
            // Exceptions are logged and not rethrown, so shutdown continues even if saving
            // settings or sending telemetry fails.
            _logger.UnhandledException(ex);
		}
		finally
		{
            _logger.MethodFinished();
        }
	}
	#endregion

	#region Search table & database loading

	private void GetSearchTablePaths(string manufacturerOpkName)
	{
		try
		{
			_logger.MethodCalled();
			using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity();

			var searchTableLocator = new SearchTableLocator(
				_telemetryProvider.DatahubLoggerFactory,
				_telemetryProvider.InstrumentationSource
			);
			// Databases are searched under CommonApplicationData in "RalneRen Plugins\" followed by
			// the manufacturer's OPK name.
			var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"RalneRen Plugins\\" + manufacturerOpkName);

			// If locating throws, the catch below only logs, and both lists keep their earlier
			// contents, which are empty on the first call.
			_searchTablePathsAll = searchTableLocator.GetSearchTablePaths(appDataPath, _languageController.LanguageId, SearchTableFileFormats.Unknown);
			// DatabaseHasArticles logs an unreadable database and treats it as having no articles,
			// so the remaining databases are still kept.
			_searchTablePaths = _searchTablePathsAll.Where(DatabaseHasArticles).ToList();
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
	/// Returns a single search table metadata object for the demo database shipped with the application.
	/// </summary>
	private static List<SearchTableLocationInformation> GetSearchDemoTablePaths()
	{
		var searchTablePaths = new List<SearchTableLocationInformation>();
		// The demo archive is looked up next to the executing assembly; when the directory can't
		// be found, the path stays relative.
		var databaseFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Database/SearchTable(2057).zip");

		var searchTable = new SearchTableLocationInformation
		{
			DatabaseInternalName = "",
			DatabaseLabel = "",
			SearchTablePath = databaseFilePath
		};

		searchTablePaths.Add(searchTable);
		return searchTablePaths;
	}

	private bool DatabaseHasArticles(SearchTableLocationInformation searchTableLocationInformation)
	{
		try
		{
			_logger.MethodCalled();

			// The catalogue is found next to the search table: for "...\DB1\SearchTable.zip" it
			// opens "...\DB1\Catalogue.dxb".
			var databaseFilePath = Path.Combine(Path.GetDirectoryName(searchTableLocationInformation.SearchTablePath) ?? string.Empty, "Catalogue.dxb");
			// The using block keeps SingleCoreMode for the whole open, read and close sequence and
			// disposes it afterwards.
			using (new Structure.ProcessManagement.SingleCoreMode())
			{
				var dba = _databaseAccess!.InitializeDba(databaseFilePath);
				dba.OpenDBConnection();
				var luminaireTable = dba.GetLuminaireTable(false);
				dba.CloseDBConnection();

				// A database counts as usable only if its luminaire table has at least one row; an
				// empty table returns false and drops the database from _searchTablePaths.
				return luminaireTable.Rows.Count > 0;
			}
		}
		catch (Exception ex)
		{
            _logger.UnhandledException(ex);
            return false;
        }
		finally
		{
            _logger.MethodFinished();
        }
	}

	private void InitializeDataAccess()
	{
		try
		{
			_logger.MethodCalled();
			using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity();

			_databaseAccess = DatabaseAccess.GetInstance(_telemetryProvider);
			// The handler is attached before initializing, so the ArticlesRead raised when reading
			// ends opens the main window.
			_databaseAccess.ArticlesRead += LoadMainWindow;

			// Comprehensive search opens every filtered database together; otherwise only one
			// database, picked by GetSearchTablePath, is opened.
			if (_config.ComprehensiveSearch)
			{
				_databaseAccess.InitializeMultiDatabaseAccess(_searchTablePaths, _telemetryProvider, _languageController, _config.DatabaseForManufacturerInfo);
			}
			else
			{
				var searchTablePath = this.GetSearchTablePath();
				_databaseAccess.InitializeSingleDatabaseAccess(searchTablePath, _telemetryProvider, _languageController, false);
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

	private SearchTableLocationInformation GetSearchTablePath()
	{
		var lastDatabase = Dial.PlugIns.Standard.Offline.Properties.Settings.Default.LastDatabase;
		// Picks the database whose label equals the saved LastDatabase. With LastDatabase "B" and
		// labels "A","B" this returns "B"; with an empty value or no match it falls back to the
		// first entry.
		var startedDatabase = !string.IsNullOrEmpty(lastDatabase) ? _searchTablePaths.FirstOrDefault(x => x.DatabaseLabel.Equals(lastDatabase)) : null;
		// If _searchTablePaths is empty, indexing throws, and InitializeDataAccess logs and
		// rethrows the exception.
		startedDatabase ??= _searchTablePaths[0];

		return startedDatabase;
	}

	/// <summary>
	/// Loads the main window.
	/// </summary>
	/// <remarks>
	/// This method is called when the data access process has been finished.
	/// </remarks>
	private void LoadMainWindow()
	{
		try
		{
			_logger.MethodCalled();
			using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity();

			// The whole window setup runs synchronously on the application dispatcher's thread,
			// where WPF windows and resources must be created.
			Current.Dispatcher.Invoke(() =>
			{
				var splashSw = System.Diagnostics.Stopwatch.StartNew();
				Thread.Sleep(1000); // Show splash screen for a minimum time to avoid flicker if loading the main window is very fast
				_splashScreen.Hide();
				
				_mainWindow = new MainWindow(_config, _telemetryProvider, _languageController, _updater, _searchTablePaths, false);
				_mainWindow.DatabaseSelected += ChangeDatabase;
				_mainWindow.LoadArticleSearch(_databaseAccess);
                // After the first load the startup handler is swapped for one that only reloads
                // the search, so later ArticlesRead events refresh this window instead of building
                // another.
                _databaseAccess.ArticlesRead -= LoadMainWindow;
				_databaseAccess.ArticlesRead += () => { _mainWindow.LoadArticleSearch(_databaseAccess); };
				    
				// Must precede LoadColoursFromConfig, which reads Current.MainWindow and does
				// nothing while it is null.
				Current.MainWindow = _mainWindow;
				LoadColoursFromConfig();
				
				_splashScreen.Close();
				// The recorded time covers the one-second wait, the window creation and the colour
				// setup, in seconds.
				_splashDuration!.Record(splashSw.Elapsed.TotalSeconds);
			});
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

	private void ChangeDatabase(SearchTableLocationInformation searchTableLocationInformation)
	{
		try
		{
			_logger.MethodCalled();
			using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity();

			// Saved before reopening, so the next start chooses this database through
			// GetSearchTablePath even if reopening fails.
			Dial.PlugIns.Standard.Offline.Properties.Settings.Default.LastDatabase = searchTableLocationInformation.DatabaseLabel;
            Dial.PlugIns.Standard.Offline.Properties.Settings.Default.Save();

            using (new WaitCursor())
            {
                // Reopens just the chosen database; the main window is refreshed through the
                // ArticlesRead handler added in LoadMainWindow. Errors are logged and not
                // rethrown.
                _databaseAccess!.InitializeSingleDatabaseAccess(searchTableLocationInformation, _telemetryProvider, _languageController, false);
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

	#endregion

	private void LoadColoursFromConfig()
	{
		try
		{
			_logger.MethodCalled();

			var currentWindow = Current.MainWindow;
			if (currentWindow == null) return;

			// Each colour becomes a brush resource on the main window under a fixed key; empty
			// settings add nothing for that key.
			AddColorResource(currentWindow, "HoverButtonForeground", _config.HoverButtonForeground);
			AddColorResource(currentWindow, "HoverButtonBackground", _config.HoverButtonBackground);
			AddColorResource(currentWindow, "Background", _config.Background);
			AddColorResource(currentWindow, "HeaderColor", _config.HeaderColor);
			AddColorResource(currentWindow, "Foreground", _config.Foreground);
			AddColorResource(currentWindow, "LinkTextColor", _config.LinkTextColor);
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

	private static void AddColorResource(Window window, string key, string colorValue)
	{
		if (!string.IsNullOrWhiteSpace(colorValue))
		{
			// A value such as "#FF0000" converts to a red brush; a value that can't be converted
			// throws, and LoadColoursFromConfig logs and rethrows it.
			window.Resources.Add(key, new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorValue)));
		}
	}

	private IDatahubTelemetryProvider SetupDatahubTelemetry(RawConfiguration rawConfig)
	{
		var telemetryConfig = new DatahubTelemetryConfiguration
		{
			Application = Dial.Datahub.Telemetry.Abstractions.Enums.Application.OfflineLuminaireCatalog,
			Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(),
			DatahubLogLevel = LogLevel.Information,
			DeploymentEnvironment = DeploymentEnvironment.Production,
			ApplicationType = ApplicationType.Silver,
			OtelHost = new("https://telemetry.example/otel"),
			OtlpAuthToken = "YOUR_OTLP_AUTH_TOKEN",
			ServiceInstanceId = rawConfig.DcfGuid
		};

		var customAttributes = new CustomAttributesProvider();
		customAttributes.SetAttribute("application.opk", rawConfig.ManufacturerOpkName);
		customAttributes.SetAttribute("application.dcf", rawConfig.DcfGuid);

		var telemetryProvider = new DatahubTelemetryProvider(telemetryConfig, customAttributes, null, null, null, new SilverOfflineTrackingModelV1());

		// Assigns the logger that every other method uses, so no logging happens before this line.
		_logger = telemetryProvider.CreateLogger<App>();

		_licenseCheckFailed = telemetryProvider.InstrumentationSource.Meter.CreateCounter<long>("application.silver.catalogue.license_check_failed");
		_splashDuration = telemetryProvider.InstrumentationSource.Meter.CreateHistogram<double>("application.silver.catalogue.splash_duration", "s");
		
		// The direct cast throws InvalidCastException if the provider's tracker is not a
		// SilverOfflineTrackingModelV1.
		var tracker = (SilverOfflineTrackingModelV1)telemetryProvider.Tracker;
        tracker.StartedAt = DateTime.UtcNow;
        tracker.ServiceInstanceId = rawConfig.DcfGuid;
        tracker.SessionId = telemetryConfig.SessionId;

		// With a RalneRen instance id only that id is set on the tracker; otherwise a custom id is
		// used and CustomInstanceId is set instead.
		var ralnerenInstanceId = RalnerenInfoAccess.GetInstanceId();
		if (string.IsNullOrEmpty(ralnerenInstanceId))
		{
			// A generated id is persisted only once and is then reused on every launch without a
			// RalneRen instance id.
			var customInstanceId = string.IsNullOrEmpty(Dial.PlugIns.Standard.Offline.Properties.Settings.Default.LastCustomInstanceId) ? $"{Guid.NewGuid()}" : Dial.PlugIns.Standard.Offline.Properties.Settings.Default.LastCustomInstanceId;
			if (string.IsNullOrEmpty(Dial.PlugIns.Standard.Offline.Properties.Settings.Default.LastCustomInstanceId))
			{
				Dial.PlugIns.Standard.Offline.Properties.Settings.Default.LastCustomInstanceId = customInstanceId;
				Dial.PlugIns.Standard.Offline.Properties.Settings.Default.Save();
			}

			tracker.CustomInstanceId = customInstanceId;
		}
		else
		{
			tracker.RalnerenInstanceId = ralnerenInstanceId;
		}

		// Runs after one of the two ids is set, so it sees the id this launch will report.
		tracker.IdentifierSwitch = DetectIdentifierSwitch(tracker.CustomInstanceId, tracker.RalnerenInstanceId);

		tracker.TryTrack();

		return telemetryProvider;
	}

	/// <summary>
	/// Compares the stored and the current RalneRen instance ids and returns a switch, or null when
	/// there is none. Only the first-launch case writes LastRalnerenInstanceId.
	/// </summary>
	internal static IdentifierSwitch? DetectIdentifierSwitch(string? customInstanceId, string? ralnerenInstanceId)
	{
		// Reads the RalneRen id saved on an earlier launch, which is the value compared with the
		// current id.
		var lastRalnerenInstanceId = Dial.PlugIns.Standard.Offline.Properties.Settings.Default.LastRalnerenInstanceId;
		var hadRalnerenInstanceIdBefore = !string.IsNullOrEmpty(lastRalnerenInstanceId);
		var ralnerenInstanceIdPresent = !string.IsNullOrEmpty(ralnerenInstanceId);
		var customInstanceIdPresent = !string.IsNullOrEmpty(customInstanceId);

		// First ever launch: record the Id, no switch.
		if (!hadRalnerenInstanceIdBefore && !customInstanceIdPresent && ralnerenInstanceIdPresent)
		{
			Dial.PlugIns.Standard.Offline.Properties.Settings.Default.LastRalnerenInstanceId = ralnerenInstanceId;
			Dial.PlugIns.Standard.Offline.Properties.Settings.Default.Save();
			return null;
		}

		// Saved "A" and current "B" returns a switch to "B" that carries "A" as the previous id;
		// when the saved and current ids are equal, no case matches and null is returned.
		if (hadRalnerenInstanceIdBefore && ralnerenInstanceIdPresent && lastRalnerenInstanceId != ralnerenInstanceId)
		{
			return new IdentifierSwitch(ralnerenInstanceId!, IdentifierChange.CustomToRalneren, null, lastRalnerenInstanceId);
		}

		// Nothing was saved before, and both a custom id and a RalneRen id are present: the switch
		// carries the new RalneRen id and the custom id it replaces, and nothing is saved here.
		if (!hadRalnerenInstanceIdBefore && customInstanceIdPresent && ralnerenInstanceIdPresent)
		{
			return new IdentifierSwitch(ralnerenInstanceId!, IdentifierChange.DefaultToRalneren, customInstanceId);
		}

		// A RalneRen id was stored before but none is present now, so the stored id is reported
		// together with the custom id.
		if (hadRalnerenInstanceIdBefore && customInstanceIdPresent && !ralnerenInstanceIdPresent)
		{
			return new IdentifierSwitch(lastRalnerenInstanceId!, IdentifierChange.RalnerenToDefault, customInstanceId);
		}

		// Every other combination, for example no ids at all or an unchanged RalneRen id, reports
		// no switch.
		return null;
	}
}
