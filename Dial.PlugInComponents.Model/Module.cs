namespace Dial.PlugInComponents.Model;

/// <summary>
/// A colour adjustable module; each channel carries one lamp.
/// </summary>
public class Module
{
    public double TotalLoad { get; set; }
    public List<Channel> Channels { get; set; } = [];
}
