namespace Dial.Datahub.Telemetry.Abstractions.Enums;

/// <summary>
///     Specifies the type of the deployment environment.
/// </summary>
public enum DeploymentEnvironment
{
    /// <summary>
    /// None equals zero, but the configuration defaults to Development instead.
    /// </summary>
    None,
    Development,
    Staging,
    Production
}
