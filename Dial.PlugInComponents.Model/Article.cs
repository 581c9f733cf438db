using SearchTableWorksModel;

namespace Dial.PlugInComponents.Model;

/// <summary>
/// One luminaire of a catalogue's search table. Sizes are in metres, power in watts, flux in
/// lumens, temperatures in degrees Celsius.
/// </summary>
public class Article
{
    public int NodeId { get; set; }
    public string UpdateGuid { get; set; }

    /// <summary>
    /// The catalogue the article was read from.
    /// </summary>
    public DatabaseInfo Database { get; set; }

    public string Name { get; set; }
    public string Number { get; set; }
    public string DescriptionText { get; set; }
    public int SortNo { get; set; }

    /// <summary>
    /// Node ids of the picture file and of the light distribution curve file in the catalogue.
    /// </summary>
    public int Picture { get; set; }
    public int Ldc { get; set; }

    /// <summary>
    /// Power of the luminaire and its luminous flux; TotalFlux is the flux shown to the user.
    /// </summary>
    public double Power { get; set; }
    public double Flux { get; set; }
    public double TotalFlux { get; set; }

    public double Length { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Diameter { get; set; }
    public double InstallationLength { get; set; }
    public double InstallationWidth { get; set; }
    public double InstallationDepth { get; set; }
    public double InstallationDiameter { get; set; }
    public double Weight { get; set; }
    public bool Tiltable { get; set; }
    public double MaxTiltAngle { get; set; }
    public string NominalVoltage { get; set; }
    public string IkRating { get; set; }
    public double TemperatureFrom { get; set; }
    public double TemperatureTo { get; set; }
    public int NrLamps { get; set; }

    /// <summary>
    /// Number of data items and the size text "LxWxH" in millimetres of the first one with a
    /// light emitting object.
    /// </summary>
    public int NrDataItems { get; set; }
    public string FirstDataItemWithLeoSizeInMillimeter { get; set; }

    /// <summary>
    /// The lamps of all equipments, in equipment order.
    /// </summary>
    public List<Lamp> Lamps { get; set; } = [];
    public List<Equipment> Equipments { get; set; } = [];
    public List<Leo> Leos { get; set; } = [];
    public List<Module> Modules { get; set; } = [];
    public List<Region> Regions { get; set; } = [];

    /// <summary>
    /// Keyed "Group1" to "Group20".
    /// </summary>
    public Dictionary<string, Group> Groups { get; set; } = [];

    public List<DcValue> DCMountingPlace { get; set; } = [];
    public List<DcValue> DCShape { get; set; } = [];
    public List<DcValue> DCAdjustability { get; set; } = [];
    public List<DcValue> DCLightDistribution { get; set; } = [];
    public List<DcValue> DCControlable { get; set; } = [];
    public List<DcValue> DCProtection { get; set; } = [];
    public List<DcValue> LSLabel { get; set; } = [];
    public List<DcValue> Application { get; set; } = [];
    public List<MountingTypeInfo> MountingTypes { get; set; } = [];

    /// <summary>
    /// Light output ratio of each light emitting equipment, as a fraction.
    /// </summary>
    public List<double> Lor { get; set; } = [];
    public List<string> EmergencyPowerSupply { get; set; } = [];
    public List<string> LumDistType { get; set; } = [];
    public List<string> ProductTypeName { get; set; } = [];
}
