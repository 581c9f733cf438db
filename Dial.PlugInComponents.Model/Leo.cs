namespace Dial.PlugInComponents.Model;

/// <summary>
/// A light emitting object of an article.
/// </summary>
public class Leo
{
    public int NodeId { get; set; }
    public bool IsEmergency { get; set; }
}
