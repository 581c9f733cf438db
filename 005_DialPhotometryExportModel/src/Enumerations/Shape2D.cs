/*
 * Two-dimensional shape kind; Unknown is -1 and FromPhotometry skips to 4.
 */
namespace Dial.PhotometryExport.Model.Enumerations;

public enum Shape2D : short
{
    Unknown = -1,
    None = 0,
    Rectangle = 1,
    Circle = 2,
    FromPhotometry = 4
}
