/*
 * A source-generated Information-level log method whose template is the tracking payload itself;
 * Tracker sends every message through it.
 */
using Microsoft.Extensions.Logging;

namespace Dial.Datahub.Telemetry.Tracking;

public static partial class TrackingMessages
{
    [LoggerMessage(
        Level = LogLevel.Information,
        EventId = 1078075813,
        Message = "{TrackingMessage}")]
    public static partial void TrackingMessage(
        this ILogger logger,
        string trackingMessage,
        string trackingMessageType = "");
}
