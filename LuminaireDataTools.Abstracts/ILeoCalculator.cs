namespace LuminaireDataTools.Abstracts;

/// <summary>
/// Luminance (cd/m²) of one light-emitting object in the direction (C, gamma), for a lamp flux in lm.
/// </summary>
public interface ILeoCalculator
{
    double CalculateLuminanceRadian(double cInRadian, double gInRadian, double flux);
    double CalculateLuminanceDegree(double cInDegree, double gInDegree, double flux);
    double CalculateLuminanceRadianLegacy(double cInRadian, double gInRadian, double flux);
    double CalculateLuminanceDegreeLegacy(double cInDegree, double gInDegree, double flux);
}
