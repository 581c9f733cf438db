/*
 * Plain model of a named entry with an integer sort number.
 */
namespace Dial.PlugInComponents.Model;

public class GroupElement
{
    public string Name { get; set; }
    public int SortNo { get; set; }
}
