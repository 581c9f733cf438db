namespace Dial.Datahub.Telemetry.Tracking;

/// <summary>
/// Provides a static class for all meta information about the assembly
/// </summary>
internal static class AssemblyInformations
{
    /// <summary>
    /// Contains the build configuration used for the build
    /// </summary>
#if RELEASE
    public const string
        Configuration =
            "Release";
#else
    public const string Configuration = "Debug";
#endif

    /// <summary>
    /// Contains assembly version
    /// </summary>
    public const string
        Version =
            "1.0.0";
}
