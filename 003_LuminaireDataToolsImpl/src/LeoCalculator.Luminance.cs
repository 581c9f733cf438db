using System;
using LuminaireDataTools.Abstracts;

namespace LuminaireDataTools.Impl;

public partial class LeoCalculator
  {
    /// <summary>
    /// The LEO's intensity in the direction divided by the area it shows there: its bottom
    /// (X by Y) seen under gamma, and each side (the heights at C0, C90, C180, C270) seen from the
    /// side's C direction. Zero where no area is seen.
    /// </summary>
    public double CalculateLuminanceDegree(double cInDegree, double gInDegree, double flux)
    {
      var intensity = CalculatorFactory.DefaultInstance.CreatePhotometryCalculator(_leo.PhotometricObject)
        .CalculateIntensityDegree(cInDegree, gInDegree, flux);

      var c = cInDegree * Math.PI / 180;
      var g = gInDegree * Math.PI / 180;
      var sinG = Math.Max(0, Math.Sin(g));
      // The C0 and C180 sides span the width (Y), the C90 and C270 sides the length (X).
      var area = _leo.Size.X * _leo.Size.Y * Math.Max(0, Math.Cos(g))
                 + _leo.Size.Y * _leo.HeightC0 * sinG * Math.Max(0, Math.Cos(c))
                 + _leo.Size.X * _leo.HeightC90 * sinG * Math.Max(0, Math.Sin(c))
                 + _leo.Size.Y * _leo.HeightC180 * sinG * Math.Max(0, -Math.Cos(c))
                 + _leo.Size.X * _leo.HeightC270 * sinG * Math.Max(0, -Math.Sin(c));

      return area > 0 ? intensity / area : 0;
    }
  }
