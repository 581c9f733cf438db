/*
 * Builds a calculator for a given light-emitting object or a given photometric object, one per
 * call.
 */
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Abstracts;

public interface ICalculatorFactory
{
    ILeoCalculator CreateLeoCalculator(IUldLightEmittingObject leo);
    IPhotometryCalculator CreatePhotometryCalculator(IUldPhotometricObject photometricObject);
}
