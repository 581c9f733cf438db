namespace Dial.PlugIns.Models.Enums;

/// <summary>
/// Light colour class of a colour temperature: warm up to 3300 K, neutral up to 5300 K, cold above.
/// </summary>
public enum CalculatedLightColour
{
    Unknown,
    Warm,
    Neutral,
    Cold
}
