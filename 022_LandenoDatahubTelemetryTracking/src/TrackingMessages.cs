/*
 * A source-generated Information-level log call that carries a tracker's JSON as its message.
 */
namespace Landeno.Datahub.Telemetry.Tracking;

using Microsoft.Extensions.Logging;

public static partial class TrackingMessages
{
    [LoggerMessage(Level = LogLevel.Information, Message = "{TrackingMessage}")]
    public static partial void TrackingMessage(
        this ILogger logger,
        string trackingMessage,
        string trackingMessageType = "");
}
