using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Gfx.Factory;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Abstracts;

/// <summary>
/// Writes the photometry of a ULD as a polar diagram or an LDT file.
/// </summary>
public interface IExporter
{
    byte[] CreatePolarDiagram(IUldLightEmittingObject uldLightEmittingObj, int size, GfxFormat format);
    byte[] CreatePolarDiagram(IUldPhotometricObject photometricObject, int size, GfxFormat format);
    byte[] CreatePolarDiagram(IPhotometryData photometryData, int size, GfxFormat format);
    byte[] CreateLdtFile(IUldPhotometricObject photometricObject);
}
