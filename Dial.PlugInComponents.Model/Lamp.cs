namespace Dial.PlugInComponents.Model;

public class Lamp
{
    public string Socket { get; set; }
    public string DCLampType { get; set; }
    public int ColorIndex { get; set; }

    /// <summary>
    /// Kelvin as written in the catalogue, e.g. "3000" or "3000K".
    /// </summary>
    public string ColorTemperature { get; set; }
    public string Color { get; set; }
    public double Flux { get; set; }
    public double Power { get; set; }
}
