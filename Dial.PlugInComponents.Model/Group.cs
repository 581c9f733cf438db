namespace Dial.PlugInComponents.Model;

/// <summary>
/// One of an article's manufacturer groups (Group1 to Group20); elements are keyed by their id.
/// </summary>
public class Group
{
    public Dictionary<int, GroupElement> Elements { get; set; } = [];
}
