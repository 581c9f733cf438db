namespace Dial.PhotometryExport.Model.Enumerations;

/// <summary>
/// The light distribution type of a light-emitting surface (the catalogue's LumDistTypeID). Only
/// the type the photometry export treats apart is named: two emitting rectangles
/// (direct / indirect), whose mean side length sizes the surface.
/// </summary>
public enum LumDistType
{
    TwoRectangles = 2,
}
