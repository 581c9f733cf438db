using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Standard.Offline.Abstractions.Controller;
using Structure;

namespace Dial.PlugIns.Standard.Offline.Abstractions;

/// <summary>
/// Database access for the web catalogue and Ralneren evo
/// </summary>
public interface IDatabaseAccess
{
    /// <summary>
    /// Sets or gets the language id to get the manufacturer information in national language.
    /// </summary>
    int LanguageId { get; set; }

    /// <summary>
    /// List of all articles, that could be sent to Ralneren.
    /// </summary>
    List<Article> Articles { get; set; }

    /// <summary>
    /// List of all regions of the manufacturer, that has to be considerd.
    /// </summary>
    List<Region> Regions { get; set; }


    /// <summary>
    /// Holds a single name, while multi-database initialization takes a list of search tables;
    /// LoadImageFile and GetDba receive the database internal name as an argument on each call.
    /// </summary>
    string DatabaseInternalName { get; set; }

    /// <summary>
    /// Has a public setter, so callers as well as the implementation can change the busy state.
    /// </summary>
    bool IsBusy { get; set; }

    /// <summary>
    /// Event will be triggered, when the reading of the articles from 
    /// the database is finished.
    /// </summary>
    event Action ArticlesRead;

    /// <summary>
    /// Initializes the database access, so far the database path is given.
    /// </summary>
    void InitializeSingleDatabaseAccess(SearchTableLocationInformation searchTableLocationInformation,
        IDatahubTelemetryProvider telemetryProvider, ILanguageController languageController, bool demoMode);


    /// <summary>
    /// Initializes the database access, so far multi database mode is active.
    /// </summary>
    void InitializeMultiDatabaseAccess(List<SearchTableLocationInformation> searchTableLocationInformation,
        IDatahubTelemetryProvider telemetryProvider, ILanguageController languageController, string databaseForManufacturerInfo);

    /// <summary>
    /// Initializes the dba object for the given full pathfilename of the search table file.
    /// </summary>
    DBA InitializeDba(string dbFilePath);

    /// <summary>
    /// Writes an article to a jod file for Ralneren exchange.
    /// </summary>
    void SendToRalneren(Article article);

    /// <summary>
    /// Loads the image file of a article.
    /// </summary>
    Structure.File LoadImageFile(int fileNodeId, string databaseInternalName);

    /// <summary>
    /// Gets the dba.
    /// </summary>
    DBA? GetDba(string databaseInternalName);

}
