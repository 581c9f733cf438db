/*
 * Computes luminance for one stored light-emitting object. Radian inputs are converted to degrees
 * and passed to the degree-based calculation. The legacy variants forward the stored object and
 * the unchanged arguments to the injected legacy calculator.
 */
using LuminaireDataTools.Abstracts;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Extensions;

namespace LuminaireDataTools.Impl;

public partial class LeoCalculator : ILeoCalculator
  {
    private readonly IUldLightEmittingObject _leo;
    private readonly ILeoCalculatorLegacy _calculatorLegacy;

    public LeoCalculator(IUldLightEmittingObject leo, ILeoCalculatorLegacy calculatorLegacy)
    {
      _leo = leo;
      _calculatorLegacy = calculatorLegacy;
    }
    public double CalculateLuminanceRadian(double cInRadian, double gInRadian, double flux)
    {
      // Both angles are converted with ToDegree before delegating, so the radian and degree entry
      // points share one calculation; for example, a C angle of π/2 becomes 90.
      var cInDegree = cInRadian.ToDegree();
      var gInDegree = gInRadian.ToDegree();
      return CalculateLuminanceDegree(cInDegree, gInDegree, flux);
    }
    
    public double CalculateLuminanceRadianLegacy(double cInRadian, double gInRadian, double flux)
    {
      // Arguments stay in radians; the legacy calculator receives them together with the stored
      // LEO.
      return _calculatorLegacy.CalculateLuminanceRadianLegacy(_leo, cInRadian, gInRadian, flux);
    }
    
    public double CalculateLuminanceDegreeLegacy(double cInDegree, double gInDegree, double flux)
    {
      return _calculatorLegacy.CalculateLuminanceDegreeLegacy(_leo, cInDegree, gInDegree, flux);
    }
  }
