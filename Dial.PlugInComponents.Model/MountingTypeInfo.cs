/*
 * Plain model holding one mounting type as a settable string.
 */
namespace Dial.PlugInComponents.Model;

public class MountingTypeInfo
{
    public string MountingType { get; set; }
}
