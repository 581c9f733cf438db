/*
 * Callers build the library's objects only through these methods. A polar chart needs photometry
 * data plus settings from CreatePolarSettings, and photometry data comes from a light-emitting
 * object, which can itself be built from a light distribution.
 */
using Dial.PhotometrySuite.Charts.DataInterface;
using Dial.PhotometrySuite.Charts.Public;
using Dial.PhotometrySuite.Core;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Import.Public;
using UnifiedLuminaireDataTools.Abstract.LampData;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Abstracts;

/// <summary>
/// Creates the photometry library's objects: parsers, file-type detectors, photometry data, light
/// distributions, lamp sets and polar charts.
/// </summary>
public interface IPhotometrySuiteFactory
{
    /// <summary>
    /// LorReturnMode defaults to LorAlways, here and in CreatePhotometryData, when callers omit it.
    /// </summary>
    IPhotometryParser CreatePhotometryParser(LorReturnMode lorReturnMode = LorReturnMode.LorAlways);
    IPhotometryFileTypeDetector CreateFileTypeDetector();
    IPolarLdcSettings CreatePolarSettings();
    IPolarLdcChart CreatePolarChart(IPhotometryData photometryData, IPolarLdcSettings settings);
    IPhotometryData CreatePhotometryData(ILightEmittingObject leo, LorReturnMode lorReturnMode = LorReturnMode.LorAlways);
    /// <summary>
    /// Angles and intensities come as separate arrays; flux defaults to 0 and isAbsolute to false.
    /// </summary>
    ILightDistribution CreateLightDistribution(double[] cAngles, double[] gAngles, double[] intensities, LdtSymmetry symmetry, double flux = 0, bool isAbsolute = false);
    ILightEmittingObject CreateLightEmittingObject(ILightDistribution lightDistribution);
    IEquipmentMutable CreateEquipment(IUldLampData lampData);
    byte[] WritePhotometryDataToLdt(IPhotometryData data);
}
