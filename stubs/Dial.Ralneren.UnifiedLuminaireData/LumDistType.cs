// Stand-in for the design program's unified luminaire data library
// (Dial.Ralneren.UnifiedLuminaireData): the light distribution type of a light-emitting object,
// numbered as the catalogue's LumDistTypeID, which the photometry export (025) casts to it.
namespace Dial.Ralneren.UnifiedLuminaireData
{
    /// <summary>
    /// Only the type the photometry export treats apart is named: two emitting rectangles
    /// (direct / indirect), whose mean side length sizes the surface.
    /// </summary>
    public enum LumDistType
    {
        TwoRectangles = 2,
    }
}
