/*
 * Checks a ULD product in two ways: generally, and for saving to file.
 */
using System;
using UnifiedLuminaireDataTools.Abstract;

namespace LuminaireDataTools.Abstracts;

public interface IProductValidator : IDisposable
{
    bool IsProductValidToSaveFile(IUldProduct uldProduct);
    bool IsProductValid(IUldProduct uldProduct);
}
