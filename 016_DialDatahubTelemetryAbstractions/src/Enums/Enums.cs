/*
 * Defines the enums that describe the deployment environment, application type and application
 * identity.
 */
namespace Dial.Datahub.Telemetry.Abstractions.Enums;

/// <summary>
/// Each enum starts with None = 0, so an unset field or property gets None.
/// </summary>
public enum DeploymentEnvironment
{
    None = 0,
    Development,
    Staging,
    Production
}

public enum ApplicationType
{
    None = 0,
    Api,
    Desktop,
    BlazorServer,
    Silver
}

/// <summary>
/// The configuration builds its activity source and meter names from this member's name, so
/// renaming a member changes those names.
/// </summary>
public enum Application
{
    None = 0,
    Datahub,
    RalnerenBridgeForRevit,
    Fastcalc,
    PhotometryService,
    SilverOffline,
    SilverOnline,
    BasicGoldOffline,
    BasicGoldOnline,
    UldService,
    IfcService,
    CssApi,
    OfflineLuminaireCatalog
}
