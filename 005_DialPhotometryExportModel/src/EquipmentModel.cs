/*
 * Holds lamp and power data for one equipment set and can be copied through CloneableBase. The
 * string properties start empty rather than null. Clone builds a new instance that carries over
 * each of the nine property values.
 */
namespace Dial.PhotometryExport.Model;

public class EquipmentModel : CloneableBase<EquipmentModel>
{
    public int NumberOfLightSources { get; set; }

    public int ColorRenderingIndex { get; set; }

    public double LampFlux { get; set; }

    public double LampPower { get; set; }

    public double TotalSystemPower { get; set; }

    public int LampType { get; set; }

    public string ColorTemperature { get; set; } = string.Empty;
    
    public string LampName { get; set; } = string.Empty;

    public string IlcosDesignation { get; set; } = string.Empty;

    /// <summary>
    /// Strings are copied by reference, which still leaves the clone independent because strings
    /// are immutable.
    /// </summary>
    public override EquipmentModel Clone()
    {
        return new EquipmentModel
        {
            NumberOfLightSources = NumberOfLightSources,
            ColorTemperature = ColorTemperature,
            ColorRenderingIndex = ColorRenderingIndex,
            LampFlux = LampFlux,
            LampPower = LampPower,
            TotalSystemPower = TotalSystemPower,
            LampType = LampType,
            LampName = LampName,
            IlcosDesignation = IlcosDesignation 
        };
    }
}
