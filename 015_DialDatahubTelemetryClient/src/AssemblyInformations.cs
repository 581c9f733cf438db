/*
 * Exposes fixed version and build-configuration strings as compile-time constants for internal
 * use.
 */
namespace Dial.Datahub.Telemetry.Client
{
    internal static class AssemblyInformations
    {
        public const string Version = "1.0.0";
        public const string Configuration = "Release";
    }
}
