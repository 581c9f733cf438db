/*
 * Symmetry kinds numbered 0 to 4, declared without the Flags attribute.
 */
namespace Dial.PhotometryExport.Model.Enumerations;

public enum SymmetryIndicators
{
    None = 0,
    Rotationally = 1,
    TwoAxisSymmetry = 2,
    C0C180Symmetry =3,
    C90C270Symmetry = 4
}
