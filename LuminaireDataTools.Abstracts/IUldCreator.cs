/*
 * Product creation takes three kinds of input (file, URL and bytes), and enrichment takes two
 * (file path or bytes), for whole products and for their parts. Dispatch reports a DispatchStatus
 * for each target.
 */
using System;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Abstracts;

/// <summary>
/// Creates ULD products from files, URLs and bytes, fills them from photometry and sends them to
/// RalneRen.
/// </summary>
public interface IUldCreator : IDisposable
{
    DispatchStatus SendToProject(IUldProduct product);
    DispatchStatus SendToDatabase(IUldProduct product);
    IUldProduct CreateEmptyUld();
    /// <summary>
    /// The Try form returns success as a bool and the product through its out parameter.
    /// </summary>
    bool TryCreateUldFromBinary(byte[] data, out IUldProduct product);
    /// <summary>
    /// These return IProduct rather than IUldProduct.
    /// </summary>
    IProduct CreateFromFile(string file);
    IProduct CreateFromUrl(string file);
    IProduct CreateFromSafeArray(byte[] bytes);
    bool TryEnrichProduct(IUldProduct product, string file);
    bool TryEnrichProduct(IUldProduct product, byte[] data);
    bool TryEnrichPhotometricObj(IUldPhotometricObject photometricObject, string file);
    bool TryEnrichPhotometricObj(IUldPhotometricObject photometricObject, byte[] data);
    /// <summary>
    /// Only the data item enrichment has no byte overload.
    /// </summary>
    bool TryEnrichDataItem(IUldDataItem dataItem, string file);
    bool TryEnrichLightEmittingObj(IUldLightEmittingObject leo, string file);
    bool TryEnrichLightEmittingObj(IUldLightEmittingObject leo, byte[] data);
}
