namespace Dial.PlugInComponents.Model;

/// <summary>
/// One entry of a descriptive category (shape, protection, label, ...): its id and its text.
/// </summary>
public class DcValue
{
    public int Id { get; set; }
    public string Value { get; set; }
}
