/*
 * Flags an exception as logged by storing a marker under a fixed key in its Data dictionary, so
 * later handlers can skip it.
 */
namespace Dial.Datahub.Telemetry.Abstractions.Extensions;

internal static class ExceptionLoggingExtensions
{
    private const string LoggedKey = "Datahub.Logged";

    /// <summary>
    /// Only the key's presence is checked; the stored value is ignored.
    /// </summary>
    public static bool IsAlreadyLogged(this Exception ex)
        => ex.Data.Contains(LoggedKey);

    public static void MarkAsLogged(this Exception ex)
        => ex.Data[LoggedKey] = true;
}
