using Dial.PhotometrySuite.Core.Public;

namespace LuminaireDataTools.Abstracts;

/// <summary>
/// Reads a photometry file (EULUMDAT, IES) into the photometry library's data.
/// </summary>
public interface IPhotometryLoader
{
    IPhotometryData CreatePhotometryData(string file);
    IPhotometryData CreatePhotometryData(byte[] data);
}
