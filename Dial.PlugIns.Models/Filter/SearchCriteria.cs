/*
 * Plain holder for filter selections, with public setters and no checks, so any combination of
 * values can be set. Multi-choice criteria are lists of strings or of other values, free-text
 * criteria are single strings, and numeric bounds use Range or Range<double>.
 */
using Dial.PlugIns.Models.Enums;

namespace Dial.PlugIns.Models.Filter;

/// <summary>
/// The selections of the filter panel; an unset criterion matches every article.
/// </summary>
public class SearchCriteria
{
    /// <summary>
    /// Region is one string, not a list, so only one region can be chosen.
    /// </summary>
    public string Region { get; set; }
    /// <summary>
    /// Twenty numbered group lists run from Group1 to Group20, and each list is null until set.
    /// </summary>
    public List<string> Group1 { get; set; }
    public List<string> Group2 { get; set; }
    public List<string> Group3 { get; set; }
    public List<string> Group4 { get; set; }
    public List<string> Group5 { get; set; }
    public List<string> Group6 { get; set; }
    public List<string> Group7 { get; set; }
    public List<string> Group8 { get; set; }
    public List<string> Group9 { get; set; }
    public List<string> Group10 { get; set; }
    public List<string> Group11 { get; set; }
    public List<string> Group12 { get; set; }
    public List<string> Group13 { get; set; }
    public List<string> Group14 { get; set; }
    public List<string> Group15 { get; set; }
    public List<string> Group16 { get; set; }
    public List<string> Group17 { get; set; }
    public List<string> Group18 { get; set; }
    public List<string> Group19 { get; set; }
    public List<string> Group20 { get; set; }
    public List<string> Application { get; set; }
    public List<string> ProductType { get; set; }
    public List<string> MountingType { get; set; }
    public List<string> DcLightDistribution { get; set; }
    public List<string> LightDistributionType { get; set; }
    public List<string> Shape { get; set; }
    public List<string> Label { get; set; }
    public List<string> LampType { get; set; }
    public List<string> Socket { get; set; }
    public List<string> EmergencyPowerSupply { get; set; }
    public List<EmergencyLightingProperty> EmergencyLightingProperties { get; set; }
    public List<CalculatedLightColour> CalculatedLightColour { get; set; }
    /// <summary>
    /// LightColour, Ip and Ik are single strings, unlike the list criteria above.
    /// </summary>
    public string LightColour { get; set; }
    public string Ip { get; set; }
    public string Ik { get; set; }

    /// <summary>
    /// Minimum colour rendering index.
    /// </summary>
    public int Cri { get; set; }
    /// <summary>
    /// Cri above is an int, so it is never null and starts at 0; colour temperature and the size
    /// bounds use Range.
    /// </summary>
    public Range ColourTemperature { get; set; }
    public Range Length { get; set; }
    public Range Width { get; set; }
    public Range Height { get; set; }
    public Range InstallationLength { get; set; }
    public Range InstallationWidth { get; set; }
    public Range InstallationDepth { get; set; }
    /// <summary>
    /// The flux, power and efficacy bounds use Range&lt;double&gt; rather than Range.
    /// </summary>
    public Range<double> TotalFlux { get; set; }
    public Range<double> TotalPower { get; set; }
    public Range<double> LampFlux { get; set; }
    public Range<double> LampPower { get; set; }
    public Range<double> Efficacy { get; set; }
    /// <summary>
    /// Ambient temperatures are lists of values rather than ranges.
    /// </summary>
    public List<double> AmbientTemperatureMin { get; set; }
    public List<double> AmbientTemperatureMax { get; set; }
}
