/*
 * Compile-time constants holding this assembly's build configuration and version string.
 */
namespace Landeno.Datahub.Telemetry.Tracking;

internal static class AssemblyInformations
{
    public const string Configuration = "Release";

    public const string Version = "1.0.0";
}
