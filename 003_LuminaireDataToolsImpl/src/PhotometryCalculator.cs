using System;
using LuminaireDataTools.Abstracts;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Impl;

/// <summary>
/// Intensities of one photometric object: its table (cd/klm) times the correction factor, scaled
/// to the given lamp flux (lm).
/// </summary>
public class PhotometryCalculator : IPhotometryCalculator
  {
    private readonly IUldPhotometricObject _photometricObject;
    private readonly IPhotometryCalculatorLegacy _calculatorLegacy;
    private readonly IPhotometrySuiteFactory _photometrySuiteFactory;

    public PhotometryCalculator(IUldPhotometricObject photometricObject, IPhotometryCalculatorLegacy calculatorLegacy, IPhotometrySuiteFactory photometrySuiteFactory)
    {
      _photometricObject = photometricObject;
      _calculatorLegacy = calculatorLegacy;
      _photometrySuiteFactory = photometrySuiteFactory;
    }

    /// <summary>
    /// Interpolated linearly between the neighbouring C-planes and gamma angles of the full table,
    /// which the photometry library builds from the planes the symmetry keeps. C wraps at 360°,
    /// gamma is held to the measured range.
    /// </summary>
    public double CalculateIntensityDegree(double cInDegree, double gInDegree, double flux)
    {
      var distribution = _photometrySuiteFactory.CreateLightDistribution(
        _photometricObject.CAngles,
        _photometricObject.GAngles,
        _photometricObject.IntensityValues,
        _photometricObject.Symmetry);

      var cAngles = distribution.CAngles;
      var table = distribution.Intensities;
      var c = ((cInDegree % 360) + 360) % 360;

      // The plane at or before c and the one after it, past the last plane back to the first.
      int before = cAngles.Length - 1;
      for (int i = 0; i < cAngles.Length; i++)
        if (cAngles[i] <= c) before = i;
      int after = (before + 1) % cAngles.Length;
      var span = ((cAngles[after] - cAngles[before]) % 360 + 360) % 360;
      var t = span > 0 ? (((c - cAngles[before]) % 360 + 360) % 360) / span : 0;

      var intensity = (1 - t) * Interpolate(distribution.GAngles, table[before], gInDegree)
                      + t * Interpolate(distribution.GAngles, table[after], gInDegree);
      return intensity * _photometricObject.CorrectionFactor * flux / 1000;
    }

    public double CalculateIntensityDegreeLegacy(double cInDegree, double gInDegree, double flux)
    {
      return _calculatorLegacy.CalculateIntensityDegreeLegacy(_photometricObject, cInDegree, gInDegree, flux);
    }

    private static double Interpolate(double[] gAngles, double[] values, double g)
    {
      if (g <= gAngles[0]) return values[0];
      for (int i = 1; i < gAngles.Length; i++)
      {
        if (g > gAngles[i]) continue;
        var t = (g - gAngles[i - 1]) / (gAngles[i] - gAngles[i - 1]);
        return (1 - t) * values[i - 1] + t * values[i];
      }

      return values[values.Length - 1];
    }
  }
