/*
 * Turns an intensity into a luminance for one LEO: the degree method asks the calculator for its
 * LEO's photometric object for the legacy intensity and divides it by the projected area, and the
 * radian method converts both angles and calls it.
 */
using System;
using System.Threading;
using LuminaireDataTools.Abstracts;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Extensions;

namespace LuminaireDataTools.Impl;

/// <summary>
/// The older luminance: the nearest measured intensity over the LEO's bottom (X by Y) seen under
/// gamma; its sides are not counted.
/// </summary>
public sealed class LeoCalculatorLegacy : ILeoCalculatorLegacy
  {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static ILeoCalculatorLegacy? _instance;

    public static ILeoCalculatorLegacy DefaultInstance
    {
      get
      {
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          return _instance ??= new LeoCalculatorLegacy();
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    public double CalculateLuminanceRadianLegacy(IUldLightEmittingObject leo, double cInRadian, double gInRadian, double flux)
    {
      return CalculateLuminanceDegreeLegacy(leo, cInRadian.ToDegree(), gInRadian.ToDegree(), flux);
    }

    public double CalculateLuminanceDegreeLegacy(IUldLightEmittingObject leo, double cInDegree, double gInDegree, double flux)
    {
      var intensity = CalculatorFactory.DefaultInstance.CreatePhotometryCalculator(leo.PhotometricObject)
        .CalculateIntensityDegreeLegacy(cInDegree, gInDegree, flux);
      // Worked: a size of 0.5 by 0.2 at gamma 60° gives 0.1 × 0.5 = 0.05, so an intensity of 100
      // yields 2000; a zero size or a gamma past 90° gives an area of zero or less and a result of
      // 0.
      var area = leo.Size.X * leo.Size.Y * Math.Cos(gInDegree * Math.PI / 180);
      return area > 0 ? intensity / area : 0;
    }
  }
