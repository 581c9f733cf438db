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

    // The housing shapes the photometry export sizes by (025's GeometryHandler), named for the
    // Structure catalogue's Shape3D IDs they share with the members above: a box (1); round in X
    // and Y (2) and round in X and Z (4), as the catalogue fixer copies those sizes (GeometryFixer);
    // Z taken from Y (32, GeometryFixer's triangle); the cone shapes 16, 64 and 128 for the rest.
    Rectangle1 = Cube,
    Rectangle3 = VerticalCylinderZ,
    Rectangle4 = HorizontalCylinderZ,
    YZTrapeze = HorizontalCylinderX,
    Rectangle2 = ConeZ,
    XYTrapeze = HorizontalConeY,
    Rectangle = HorizontalConeX,
}
