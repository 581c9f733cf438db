/*
 * Describes one photometry export: Leo and case dimensions with their shapes, the four C-plane
 * heights, the file formats to write, the raw photometry bytes, the equipment list, and the
 * article and output-path text. Collections and strings start empty, so a new instance has no
 * nulls in them. Clone returns a fresh instance built from the current dimension, shape, height,
 * format, path, article and overwrite values.
 */
using Dial.PhotometryExport.Model.Enumerations;

namespace Dial.PhotometryExport.Model;

public class PhotometryFileModel : CloneableBase<PhotometryFileModel>
{
    public double G0Rotation { get; set; }
    public double LeoLength { get; set; }
    public double LeoWidth { get; set; }
    public double CaseLength { get; set; }
    public double CaseWidth { get; set; }
    public double CaseHeight { get; set; }
    public Shape3D CaseShape { get; set; }
    public Shape2D LeoShape { get; set; }
    public double HeightC0 { get; set; }
    public double HeightC90 { get; set; }
    public double HeightC180 { get; set; }
    public double HeightC270 { get; set; }
    /// <summary>
    /// A flag set; Both passes HasFlag checks for Ldt and Ies alike.
    /// </summary>
    public FileType ExportFileTypes { get; set; }

    public byte[] PhotometryData { get; set; } = [];

    public List<EquipmentModel> EquipmentModels { get; set; } = [];

    public string FilePath { get; set; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public string ArticleNumber { get; set; } = string.Empty;
    public string ArticleName { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true, so it stays set unless a caller clears it.
    /// </summary>
    public bool OverwriteDateAndOperator { get; set; } = true;

    public override PhotometryFileModel Clone()
    {
        return new PhotometryFileModel
        {
            G0Rotation = G0Rotation,
            LeoLength = LeoLength,
            LeoWidth = LeoWidth,
            CaseLength = CaseLength,
            CaseWidth = CaseWidth,
            CaseHeight = CaseHeight,
            CaseShape = CaseShape,
            LeoShape = LeoShape,
            HeightC0 = HeightC0,
            HeightC90 = HeightC90,
            HeightC180 = HeightC180,
            HeightC270 = HeightC270,
            ExportFileTypes = ExportFileTypes,
            FilePath = FilePath,
            Manufacturer = Manufacturer,
            ArticleNumber = ArticleNumber,
            ArticleName = ArticleName,
            OverwriteDateAndOperator = OverwriteDateAndOperator
        };
    }
}
