/*
 * Holds this assembly's build configuration and version as compile-time constants.
 */
namespace Dial.Datahub.Telemetry.Abstractions;

internal static class AssemblyInformations
{
    public const string Configuration = "Release";

    public const string Version = "1.0.0";

}
