/*
 * Returns the intensity of the table cell nearest a direction, scaled by the correction factor and
 * by flux over 1000, through one lazily created shared instance.
 */
using System;
using System.Linq;
using System.Threading;
using LuminaireDataTools.Abstracts;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Impl;

/// <summary>
/// The older intensity lookup: the value measured nearest to the direction, read from the
/// photometric object's table as it is stored (one plane per C angle), without interpolation.
/// </summary>
public sealed class PhotometryCalculatorLegacy : IPhotometryCalculatorLegacy
  {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static IPhotometryCalculatorLegacy? _instance;

    public static IPhotometryCalculatorLegacy DefaultInstance
    {
      get
      {
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          return _instance ??= new PhotometryCalculatorLegacy();
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    public double CalculateIntensityDegreeLegacy(IUldPhotometricObject photometricObject, double cInDegree, double gInDegree, double flux)
    {
      var cAngles = photometricObject.CAngles;
      var gAngles = photometricObject.GAngles;
      // Ties go to the lower index, since OrderBy keeps the input order; with an empty angle array
      // First throws.
      int c = Enumerable.Range(0, cAngles.Length).OrderBy(i => AngleDistance(cAngles[i], cInDegree)).First();
      int g = Enumerable.Range(0, gAngles.Length).OrderBy(i => Math.Abs(gAngles[i] - gInDegree)).First();
      // Values are stored C plane by C plane, gAngles.Length per plane, so c = 2 and g = 3 with 19
      // gamma angles reads index 41.
      return photometricObject.IntensityValues[c * gAngles.Length + g] * photometricObject.CorrectionFactor * flux / 1000;
    }

    private static double AngleDistance(double a, double b)
    {
      // Taking Abs first keeps the remainder non-negative: a = 10 and b = 350 give 340, and the
      // shorter way round, 20, is returned.
      var d = Math.Abs(a - b) % 360;
      return Math.Min(d, 360 - d);
    }
  }
