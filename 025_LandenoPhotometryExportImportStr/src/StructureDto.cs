/*
 * Bundles an article, one of its data items, its localized name and number, and an optional 3D
 * model description for the geometry and import steps.
 */
using M3DToolBox.Abstract;
using Structure;

namespace Dial.PhotometryExport.Import.Structure;

public sealed class StructureDto
{
    public StructureDto(Article article, DataItem dataItem, string articleName, string articleNumber, IM3dDescr m3dDescr)
    {
        Article = article;
        DataItem = dataItem;
        ArticleName = articleName;
        ArticleNumber = articleNumber;
        // Copied once from the article, so the article must not be null and later changes to it
        // are not reflected.
        Manufacturer = article.Manufacturer;
        M3dDescr = m3dDescr;
    }

    public Article Article { get; set; }
    public DataItem DataItem { get; set; }
    public string ArticleName { get; set; }
    public string ArticleNumber { get; set; }
    public string Manufacturer { get; set; }
    /// <summary>
    /// May be null, in which case GeometryHandler takes its sizes from the data item instead.
    /// </summary>
    public IM3dDescr M3dDescr { get; set; }
}
