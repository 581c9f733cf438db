namespace Dial.Datahub.Telemetry.Abstractions.Enums;

/// <summary>
///     Specifies the type of the application.
/// </summary>
public enum ApplicationType
{
    /// <summary>
    /// None is the first member and so equals zero, which makes it the default when unset.
    /// </summary>
    None,
    Api,
    Desktop,
    BlazorServer
}
