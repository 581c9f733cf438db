/*
 * Legacy intensity calculation at C and G angles given in degrees, with a flux.
 */
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Abstracts;

public interface IPhotometryCalculatorLegacy
{
    double CalculateIntensityDegreeLegacy(IUldPhotometricObject photometricObject, double cInDegree, double gInDegree, double flux);
}
