/*
 * Creates calculators for light-emitting objects and photometric objects. Each call returns a new
 * calculator that wraps the given object: LEO calculators get the shared legacy LEO calculator,
 * and photometry calculators get the shared legacy photometry calculator plus this factory's
 * photometry suite factory. A single shared factory is created lazily under a lock.
 */
using System.Threading;
using LuminaireDataTools.Abstracts;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Impl;

public class CalculatorFactory : ICalculatorFactory
  {
    private readonly PhotometrySuiteFactory _photometrySuiteFactory;
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static ICalculatorFactory? _instance;

    public static ICalculatorFactory DefaultInstance
    {
      get
      {
        // Fast path: once the instance exists, it is returned without taking the lock.
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          // Checks again under the lock, so a thread that waited while another created the
          // instance reuses that instance and does not build a second one.
          return _instance is not null
            ? _instance
            : _instance ??= new CalculatorFactory();
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    /// <summary>
    /// The parameterless constructor supplies a new PhotometrySuiteFactory instead of the shared
    /// default.
    /// </summary>
    public CalculatorFactory() : this(new())
    {
    }
    
    public CalculatorFactory(PhotometrySuiteFactory photometrySuiteFactory) =>
      _photometrySuiteFactory = photometrySuiteFactory;

    public ILeoCalculator CreateLeoCalculator(IUldLightEmittingObject leo) => new LeoCalculator(leo, LeoCalculatorLegacy.DefaultInstance);

    public IPhotometryCalculator CreatePhotometryCalculator(IUldPhotometricObject photometricObject) => new PhotometryCalculator(photometricObject, PhotometryCalculatorLegacy.DefaultInstance, _photometrySuiteFactory);
  }
