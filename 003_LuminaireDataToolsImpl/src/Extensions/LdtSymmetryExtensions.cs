/*
 * Maps each symmetry value of one enum to the same-named value of the other, in both directions.
 * Any value outside the four named symmetries becomes None, so those four and None come back
 * unchanged after a round trip while any other value comes back as None.
 */
using Dial.PhotometrySuite.Core.Public;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Impl.Extensions;

/// <summary>
/// Converts the symmetry between the ULD and the photometry library. Both number it as the
/// EULUMDAT symmetry indicator.
/// </summary>
public static class LdtSymmetryExtensions
{
    public static SymmetryType ToPhotometrySuite(this LdtSymmetry symmetry) =>
      symmetry switch
      {
        LdtSymmetry.VerticalAxis => SymmetryType.VerticalAxis,
        LdtSymmetry.C0C180Plane => SymmetryType.C0C180Plane,
        LdtSymmetry.C90C270Plane => SymmetryType.C90C270Plane,
        LdtSymmetry.C0C180AndC90C270Planes => SymmetryType.C0C180AndC90C270Planes,
        _ => SymmetryType.None,
      };

    public static LdtSymmetry ToUld(this SymmetryType symmetry) =>
      symmetry switch
      {
        SymmetryType.VerticalAxis => LdtSymmetry.VerticalAxis,
        SymmetryType.C0C180Plane => LdtSymmetry.C0C180Plane,
        SymmetryType.C90C270Plane => LdtSymmetry.C90C270Plane,
        SymmetryType.C0C180AndC90C270Planes => LdtSymmetry.C0C180AndC90C270Planes,
        _ => LdtSymmetry.None,
      };
}
