namespace Dial.PlugIns.Models.Enums;

/// <summary>
/// Whether an article's light emitting objects are emergency lighting. The detector and the
/// result list use the short names, the filter options the long ones; names of the same meaning
/// share a value, so the two compare equal.
/// </summary>
public enum EmergencyLightingProperty
{
    None = 0,
    OnlyEmergency = 1,
    EmergencyLightingOnly = OnlyEmergency,
    PartlyEmergency = 2,
    EmergencyLightingCombined = PartlyEmergency,
    NoEmergency = 3,
    NoEmergencyLighting = NoEmergency
}
