namespace Dial.Datahub.Telemetry.Abstractions.Enums;

/// <summary>
///     Specifies the application which is tracked.
/// </summary>
/// <remarks>
///     Common applications tracked are <see cref="Datahub" /> (this also including all other
///     products which rely on DATAHUB, Ralneren and Revit plugins...).
/// </remarks>
public enum Application
{
    /// <summary>
    /// The member name forms ActivitySourceName and MeterName, so renaming a member changes those
    /// names.
    /// </summary>
    None,
    Datahub,
    RalnerenBridgeForRevit,
    Fastcalc,
    PhotometryService,
    SilverOffline,
    SilverOnline,
    BasicGoldOffline,
    BasicGoldOnline,
    UldService,
    IfcService
}
