// Stand-in for the design program's luminaire-data library (UnifiedLuminaireDataTools.Extensions):
// angle conversion.
using System;

namespace UnifiedLuminaireDataTools.Extensions
{
    public static class AngleExtensions
    {
        public static double ToDegree(this double radian) => radian * 180.0 / Math.PI;
    }
}
