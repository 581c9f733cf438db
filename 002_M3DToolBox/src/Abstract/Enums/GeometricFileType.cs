/*
 * Lists model geometry formats, with Undefined at -1 and None at 0.
 */
namespace M3DToolBox.Abstract.Enums;

public enum GeometricFileType
{
    Undefined = -1,
    None = 0,
    Sat,
    _3Ds,
    Huddle
}
