/*
 * Extends the Tracker base with usage fields for offline use; the primary constructor passes its
 * health check, storage directory and logger straight to Tracker.
 */
using Dial.Datahub.Telemetry.Tracking;
using Dial.PlugIns.Models;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Standard.Offline.Abstractions.Tracking
{
    public class SilverOfflineTrackingModelV1(IHealthCheck otelCollectorHealthCheck, DirectoryInfo storage, ILogger logger) : Tracker(otelCollectorHealthCheck, storage, logger)
    {
        public LocalizedConfiguration LocalizedConfiguration { get; set; }
        public string? RalnerenInstanceId { get; set; }
        public string? CustomInstanceId { get; set; }
        public Dictionary<string, long>? UrlCounter { get; set; }
        public List<string>? SearchValues { get; set; }
        public Dictionary<string, long>? SendToRalnerenCounter { get; set; }
        /// <summary>
        /// Has two levels of string keys before the long count, unlike the flat counters beside it.
        /// </summary>
        public Dictionary<string, Dictionary<string, long>>? ExportPhotometryCounter { get; set; }
        public Dictionary<string, long>? ExportIesXmlCounter { get; set; }
        public Dictionary<string, long>? ExportDatasheetCounter { get; set; }
        /// <summary>
        /// Holds a single switch, not a list, next to the current instance ids.
        /// </summary>
        public IdentifierSwitch? IdentifierSwitch { get; set; }

    }
}
