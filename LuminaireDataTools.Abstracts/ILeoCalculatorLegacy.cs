/*
 * Legacy luminance calculation in two angle units, radians or degrees, each taking C and G angles
 * and a flux.
 */
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;

namespace LuminaireDataTools.Abstracts;

public interface ILeoCalculatorLegacy
{
    double CalculateLuminanceRadianLegacy(IUldLightEmittingObject leo, double cInRadian, double gInRadian, double flux);
    double CalculateLuminanceDegreeLegacy(IUldLightEmittingObject leo, double cInDegree, double gInDegree, double flux);
}
