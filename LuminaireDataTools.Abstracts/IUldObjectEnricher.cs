/*
 * Offers one Enrich overload per level of a ULD product: the whole product, a data item, a
 * photometric object or a light-emitting object. Each overload fills its object from the same
 * IPhotometryData.
 */
using Dial.PhotometrySuite.Core.Public;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Abstracts;

/// <summary>
/// Fills the parts of a ULD product from photometry data.
/// </summary>
public interface IUldObjectEnricher
{
    /// <summary>
    /// Only the product overload is given the FileType of the source. Only the two object overloads
    /// take withinProduct.
    /// </summary>
    void Enrich(IUldProduct product, IPhotometryData photometryData, FileType fileType);
    void Enrich(IUldDataItem dataItem, IPhotometryData photometryData);
    void Enrich(IUldPhotometricObject photometricObject, IPhotometryData photometryData, bool withinProduct);
    void Enrich(IUldLightEmittingObject leo, IPhotometryData photometryData, bool withinProduct);
}
