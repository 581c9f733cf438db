namespace Dial.PlugInComponents.Model;

public class Equipment
{
    public int SortNo { get; set; }

    /// <summary>
    /// NodeId of the <see cref="Leo"/> the equipment belongs to.
    /// </summary>
    public int LeoId { get; set; }
    public List<Lamp> Lamps { get; set; } = [];
}
