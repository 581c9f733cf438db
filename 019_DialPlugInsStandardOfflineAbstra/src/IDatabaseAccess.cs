/*
 * Contract for offline database access, set up from search-table location data, a telemetry
 * provider and a language controller, that exposes articles, regions and DBA handles keyed by
 * database internal name.
 */
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models;
using Structure;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Standard.Offline.Abstractions.Controller;
using Article = Dial.PlugInComponents.Model.Article;
using Region = Dial.PlugInComponents.Model.Region;

namespace Dial.PlugIns.Standard.Offline.Abstractions;

public interface IDatabaseAccess
{
    int LanguageId { get; set; }
    List<Article> Articles { get; set; }
    List<Region> Regions { get; set; }
    string DatabaseInternalName { get; set; }
    bool IsBusy { get; set; }

    /// <summary>
    /// Subscribers are notified when articles have been read.
    /// </summary>
    event Action ArticlesRead;

    void InitializeSingleDatabaseAccess(SearchTableLocationInformation searchTableLocationInformation, IDatahubTelemetryProvider telemetryProvider, ILanguageController languageController, bool demoMode);

    /// <summary>
    /// Unlike the single variant, this takes a list of locations plus the database for manufacturer
    /// info, and has no demo flag.
    /// </summary>
    void InitializeMultiDatabaseAccess(List<SearchTableLocationInformation> searchTableLocationInformation, IDatahubTelemetryProvider telemetryProvider, ILanguageController languageController, string databaseForManufacturerInfo);

    DBA InitializeDba(string dbFilePath);

    void SendToRalneren(Article article);

    Structure.File? LoadImageFile(int fileNodeId, string databaseInternalName);

    DBA? GetDba(string databaseInternalName);

}
