/*
 * Plain model holding one settable Lamp reference, which is null until set.
 */
namespace Dial.PlugInComponents.Model;

public class Channel
{
    public Lamp Lamp { get; set; }
}
