namespace LuminaireDataTools.Abstracts;

/// <summary>
/// Intensity (cd) of one photometric object in the direction (C, gamma), for a lamp flux in lm.
/// </summary>
public interface IPhotometryCalculator
{
    double CalculateIntensityDegree(double cInDegree, double gInDegree, double flux);
    double CalculateIntensityDegreeLegacy(double cInDegree, double gInDegree, double flux);
}
