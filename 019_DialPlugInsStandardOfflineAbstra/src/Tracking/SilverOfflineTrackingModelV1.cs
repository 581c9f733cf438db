/*
 * Tracker payload for offline use, holding localized configuration, instance ids, search values
 * and per-key usage counters for URLs, sends and exports, plus an optional identifier switch
 * record.
 */
using Dial.Datahub.Telemetry.Tracking;
using Dial.PlugIns.Models;

namespace Dial.PlugIns.Standard.Offline.Abstractions.Tracking;

public class SilverOfflineTrackingModelV1 : Tracker
{
    public LocalizedConfiguration LocalizedConfiguration { get; set; }

    public string? RalnerenInstanceId { get; set; }

    public string? CustomInstanceId { get; set; }

    public Dictionary<string, long>? UrlCounter { get; set; }

    public List<string>? SearchValues { get; set; }

    public Dictionary<string, long>? SendToRalnerenCounter { get; set; }

    /// <summary>
    /// Nested counters where each outer key groups inner string keys, each with its own count.
    /// </summary>
    public Dictionary<string, Dictionary<string, long>>? ExportPhotometryCounter { get; set; }

    public Dictionary<string, long>? ExportIesXmlCounter { get; set; }

    public Dictionary<string, long>? ExportDatasheetCounter { get; set; }

    public IdentifierSwitch? IdentifierSwitch { get; set; }
}
