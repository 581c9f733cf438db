/*
 * Lists two-dimensional outline shapes, with 0 reserved for Undefined.
 */
namespace M3DToolBox.Abstract.Enums;

public enum Shape2D
{
    Undefined = 0,
    Rectangle = 1,
    Circle = 2
}
