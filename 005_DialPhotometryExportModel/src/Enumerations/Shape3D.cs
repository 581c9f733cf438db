namespace Dial.PhotometryExport.Model.Enumerations;

/// <summary>
/// Members are distinct powers of two, but without [Flags]. Unknown (-1) matches any bit test.
/// </summary>
public enum Shape3D : short
{
    Unknown = -1,
    None = 0,
    Cube = 1,
    VerticalCylinderZ = 2,
    HorizontalCylinderZ = 4,
    Sphere = 8,
    ConeZ = 16,
    HorizontalCylinderX = 32,
    HorizontalConeY = 64,
    HorizontalConeX = 128,
}
