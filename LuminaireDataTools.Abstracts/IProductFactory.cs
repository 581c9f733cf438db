/*
 * Creates SLD and ULD products and the ULD parts in order: a data item from a product, and a
 * light-emitting object from a data item.
 */
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;
using UnifiedLuminaireDataTools.Abstract.Sld;

namespace LuminaireDataTools.Abstracts;

public interface IProductFactory
{
    ISldProduct CreateSldProduct();
    IUldProduct CreateUldProduct();
    IUldDataItem CreateDataItem(IUldProduct product);
    IUldLightEmittingObject CreateLightEmittingObject(IUldDataItem dataItem, bool isEmergency);
    IUldPhotometricObject CreatePhotometricObject();
    /// <summary>
    /// Readability checks come in pairs, one for a file path and one for raw bytes.
    /// </summary>
    bool IsSldReadable(string file);
    bool IsSldReadable(byte[] data);
    bool IsUldReadable(string file);
    bool IsUldReadable(byte[] data);
}
