using Dial.PhotometryExport.Model;

namespace Dial.PhotometryExport.Import.Abstractions;

/// <summary>
/// Turns products into photometry file models, one or more per product.
/// </summary>
public interface IImporter<T>
{
    IEnumerable<PhotometryFileModel> Parse(IEnumerable<T> products, ExportSettings exportSettings = null);

    IEnumerable<PhotometryFileModel> Parse(T product, ExportSettings exportSettings = null);
}
