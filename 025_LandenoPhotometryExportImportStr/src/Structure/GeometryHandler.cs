/*
 * Fills a PhotometryFileModel with the case shape, the light-emitting surface shape and their
 * sizes for one LEO of a structure data item. The public LoadGeometries chooses between two
 * sources. If a 3D model description is present, the case sizes come from that model and the LEO
 * sizes may be replaced by the matching model LEO. Otherwise both come from the data item and the
 * LEO, with axes swapped for some mounting types. Both paths end in one overload that sets the
 * shapes first, because the LEO and case dimension switches read fileModel.CaseShape. Source sizes
 * are scaled by 1000 on every path.
 */
using Dial.Ralneren.UnifiedLuminaireData;
using Dial.PhotometryExport.Model;
using Dial.PhotometryExport.Model.Enumerations;
using Structure;

namespace Dial.PhotometryExport.Import.Structure.Structure;

public class GeometryHandler
{
    /// <summary>
    /// When no model description is present, the caller's useLeoShapeAsCaseShape is not forwarded
    /// and false is passed instead, so on this path the case dimensions are always rounded to whole
    /// numbers and the case shape is never replaced.
    /// </summary>
    public void LoadGeometries(StructureDto structureDto, LEO leo, PhotometryFileModel fileModel, bool useLeoShapeAsCaseShape)
    {
        if (structureDto.M3dDescr is not null)
        {
            LoadM3dDescr(structureDto.DataItem, leo, structureDto.M3dDescr, fileModel, useLeoShapeAsCaseShape);
        }
        else
        {
            LoadGeometries(structureDto.DataItem, leo, fileModel, useLeoShapeAsCaseShape: false, structureDto.Article);
        }
    }

    /// <summary>
    /// Derives the sizes from the data item and the LEO themselves; leoSizeZ stays 0 unless the
    /// mounting type is outside the special pair.
    /// </summary>
    private static void LoadGeometries(DataItem dataItem, LEO leo, PhotometryFileModel fileModel, bool useLeoShapeAsCaseShape, Article article)
    {
        var leoSizeX = 0.0;
        var leoSizeY = 0.0;
        var leoSizeZ = 0.0;
        var caseSizeX = 0.0;
        var caseSizeY = 0.0;
        var caseSizeZ = 0.0;

        // If MountingNode is null, the first entry of the optional mountings is used, so that list
        // must then hold at least one entry.
        var mountingType = article.MountingNode?.RalnerenMountingType ?? article.MountingOptionalsNode.Mountings[0].RalnerenMountingType;
        // For these two mounting types, the LEO axis whose size is zero is dropped and the case
        // axes are permuted so the two remaining LEO axes become X and Y. For example, LEO sizes
        // X=0, Y=0.2, Z=0.05 give leoSizeX=50 and leoSizeY=200, and the case X takes Geo.SizeZ.
        // The checks run in order, so if several sizes are zero the last matching block wins. If
        // none is zero, all six sizes stay 0.
        if (mountingType.Equals(4) || mountingType.Equals(64))
        {
            if (leo.LightEmittingSurface.SizeX.Equals(0))
            {
                leoSizeX = leo.LightEmittingSurface.SizeZ * 1000;
                leoSizeY = leo.LightEmittingSurface.SizeY * 1000;
                caseSizeX = dataItem.Geo.SizeZ * 1000;
                caseSizeY = dataItem.Geo.SizeY * 1000;
                caseSizeZ = dataItem.Geo.SizeX * 1000;
            }
            if (leo.LightEmittingSurface.SizeZ.Equals(0))
            {
                leoSizeX = leo.LightEmittingSurface.SizeX * 1000;
                leoSizeY = leo.LightEmittingSurface.SizeY * 1000;
                caseSizeX = dataItem.Geo.SizeX * 1000;
                caseSizeY = dataItem.Geo.SizeY * 1000;
                caseSizeZ = dataItem.Geo.SizeZ * 1000;
            }
            if (leo.LightEmittingSurface.SizeY.Equals(0))
            {
                leoSizeX = leo.LightEmittingSurface.SizeX * 1000;
                leoSizeY = leo.LightEmittingSurface.SizeZ * 1000;
                caseSizeX = dataItem.Geo.SizeX * 1000;
                caseSizeY = dataItem.Geo.SizeZ * 1000;
                caseSizeZ = dataItem.Geo.SizeY * 1000;
            }
        }
        else
        {
            leoSizeX = leo.LightEmittingSurface.SizeX * 1000;
            leoSizeY = leo.LightEmittingSurface.SizeY * 1000;
            leoSizeZ = leo.LightEmittingSurface.SizeZ * 1000;
            caseSizeX = dataItem.Geo.SizeX * 1000;
            caseSizeY = dataItem.Geo.SizeY * 1000;
            caseSizeZ = dataItem.Geo.SizeZ * 1000;
        }

        // Both shapes stay plain ints here and are cast to Shape2D and Shape3D in the overload
        // below.
        var leoShape = leo.LightEmittingSurface.Shape2D;
        var caseShape = dataItem.Geo.Shape3D;

        LoadGeometries(caseSizeX, caseSizeY, caseSizeZ, caseShape,
            leoSizeX, leoSizeY, leoSizeZ, leoShape,
            useLeoShapeAsCaseShape, (LumDistType)leo.LightEmittingSurface.LumDistType, fileModel);
    }

    /// <summary>
    /// Shapes must be stored before the two dimension loaders run, since both switch on
    /// fileModel.CaseShape. The LEO dimensions are computed before LoadCaseGeometries may replace
    /// CaseShape, so they always use the source shape.
    /// </summary>
    private static void LoadGeometries(
        double caseSizeX, double caseSizeY, double caseSizeZ, int caseShape,
        double leoSizeX, double leoSizeY, double leoSizeZ,int leoShape,
        bool useLeoShapeAsCaseShape, LumDistType lumDistType,  PhotometryFileModel fileModel)
    {
        LoadShapes((Shape3D)caseShape, (Shape2D)leoShape, fileModel);
        LoadLeoGeometries(leoSizeX, leoSizeY, leoSizeZ, lumDistType, fileModel);
        LoadCaseGeometries(caseSizeX, caseSizeY, caseSizeZ, fileModel, useLeoShapeAsCaseShape);
    }

    /// <summary>
    /// Case sizes come from the 3D model and are rounded to whole numbers after scaling, e.g.
    /// 0.12345 becomes 123.45 and then 123. The LEO sizes are scaled but not rounded here.
    /// </summary>
    internal static void LoadM3dDescr(DataItem dataItem, LEO leo, M3DToolBox.Abstract.IM3dDescr m3dDescr, PhotometryFileModel fileModel, bool useLeoShapeAsCaseShape)
    {
        var leoSizeX = leo.LightEmittingSurface.SizeX * 1000;
        var leoSizeY = leo.LightEmittingSurface.SizeY * 1000;
        var leoSizeZ = leo.LightEmittingSurface.SizeZ * 1000;
        var leoShape = leo.LightEmittingSurface.Shape2D;
        var caseShape = dataItem.Geo.Shape3D;

        var caseSizeX = m3dDescr.DataItem.Size.X;
        var caseSizeY = m3dDescr.DataItem.Size.Y;
        var caseSizeZ = m3dDescr.DataItem.Size.Z;

        caseSizeX = Math.Round(caseSizeX * 1000, 0, MidpointRounding.AwayFromZero);
        caseSizeY = Math.Round(caseSizeY * 1000, 0, MidpointRounding.AwayFromZero);
        caseSizeZ = Math.Round(caseSizeZ * 1000, 0, MidpointRounding.AwayFromZero);

        if (leo.LightEmittingSurface.OverrideModelGeometryEnum == StructureEnums.OverrideModelGeometryEnum.Override)
        {
            // The model LEO is found by this LEO's position in dataItem.LEOList, so the model's
            // Leos must be in the same order. The LEO sizes are replaced only when that model LEO
            // carries a transformation size; otherwise the surface sizes remain.
            var index = dataItem.LEOList.IndexOf(leo);
            var correspondingLeo = m3dDescr.DataItem.Leos[index];

            if (correspondingLeo.Transformation?.Size is not null)
            {
                leoSizeX = correspondingLeo.Transformation.Size.X * 1000;
                leoSizeY = correspondingLeo.Transformation.Size.Y * 1000;
                leoSizeZ = correspondingLeo.Transformation.Size.Z * 1000;
            }
        }
        else if (leo.LightEmittingSurface.OverrideModelGeometryEnum == StructureEnums.OverrideModelGeometryEnum.SphericalRectangle)
        {
            // The source Shape2D code is replaced by the fixed value 4 for this override mode.
            leoShape = 4;
        }

        LoadGeometries(caseSizeX, caseSizeY, caseSizeZ, caseShape,
            leoSizeX, leoSizeY, leoSizeZ, leoShape,
            useLeoShapeAsCaseShape, (LumDistType)leo.LightEmittingSurface.LumDistType, fileModel);
    }

    /// <summary>
    /// Must run before LoadLeoGeometries and LoadCaseGeometries, which both read CaseShape.
    /// </summary>
    internal static void LoadShapes(Shape3D shape3D, Shape2D shape2D, PhotometryFileModel fileModel)
    {
        fileModel.CaseShape = shape3D;
        fileModel.LeoShape = shape2D;
    }

    internal static void LoadLeoGeometries(
        double sizeX,
        double sizeY,
        double sizeZ,
        LumDistType lumDistType,
        PhotometryFileModel fileModel)
    {
        // LEO width and length are chosen by the case shape, not the LEO shape. Shapes that are
        // not listed throw.
        switch (fileModel.CaseShape)
        {
            case Shape3D.Rectangle1 or Shape3D.Rectangle4 or Shape3D.Rectangle:
                fileModel.LeoWidth = sizeX;
                fileModel.LeoLength = sizeY;
                break;
            // Only sizeX is used, so width and length are equal.
            case Shape3D.Rectangle3 or Shape3D.Sphere:
                fileModel.LeoWidth = sizeX;
                fileModel.LeoLength = sizeX;
                break;
            case Shape3D.Rectangle2:
                // For two rectangles the mean of X and Y is used for both values, e.g. X=40, Y=60
                // gives 50 and 50.
                if (lumDistType == LumDistType.TwoRectangles)
                {
                    fileModel.LeoWidth = (sizeX+sizeY) / 2;
                    fileModel.LeoLength = (sizeX+sizeY) / 2;
                }
                else
                {
                    fileModel.LeoWidth = sizeX;
                    fileModel.LeoLength = sizeX;
                }
                break;
            case Shape3D.YZTrapeze:
                fileModel.LeoWidth = sizeX;
                fileModel.LeoLength = sizeY;
                break;
            case Shape3D.XYTrapeze:
                // The width is the smaller of X and Z, e.g. X=30, Z=20 gives 20; Y is not
                // compared.
                fileModel.LeoWidth = sizeX < sizeZ ? sizeX : sizeZ;
                fileModel.LeoLength = sizeY;
                break;
            default:
                throw new InvalidOperationException("Shape3D is not defined for the current data item.");
        }

        // Rounded to three decimals, halves away from zero.
        fileModel.LeoWidth = Math.Round(fileModel.LeoWidth, 3, MidpointRounding.AwayFromZero);
        fileModel.LeoLength = Math.Round(fileModel.LeoLength, 3, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Sets case width, length and height from the current CaseShape. Rectangle3 copies X into the
    /// length, Rectangle4 copies X into the height, and Sphere uses X for all three.
    /// </summary>
    internal static void LoadCaseGeometries(double sizeX, double sizeY, double sizeZ, PhotometryFileModel fileModel, bool useLeoShapeAsCaseShape)
    {
        switch (fileModel.CaseShape)
        {
            case Shape3D.Rectangle1 or Shape3D.Rectangle2 or Shape3D.Rectangle or Shape3D.XYTrapeze:
                fileModel.CaseWidth = sizeX;
                fileModel.CaseLength = sizeY;
                fileModel.CaseHeight = sizeZ;
                break;
            case Shape3D.YZTrapeze:
                fileModel.CaseWidth = sizeX;
                fileModel.CaseLength = sizeY;
                fileModel.CaseHeight = sizeZ;
                break;
            case Shape3D.Rectangle3:
                fileModel.CaseWidth = sizeX;
                fileModel.CaseLength = sizeX;
                fileModel.CaseHeight = sizeZ;
                break;
            case Shape3D.Rectangle4:
                fileModel.CaseWidth = sizeX;
                fileModel.CaseLength = sizeY;
                fileModel.CaseHeight = sizeX;
                break;
            case Shape3D.Sphere:
                fileModel.CaseWidth = sizeX;
                fileModel.CaseLength = sizeX;
                fileModel.CaseHeight = sizeX;
                break;
            default:
                throw new InvalidOperationException("Shape3D is not defined for the current data item.");
        }

        // The case shape is replaced after the sizes are set: Rectangle3 for a circular LEO,
        // otherwise Rectangle1. On this branch the case sizes are left unrounded.
        if (useLeoShapeAsCaseShape)
        {
            fileModel.CaseShape = fileModel.LeoShape == Shape2D.Circle ? Shape3D.Rectangle3 : Shape3D.Rectangle1;
        }
        else
        {
            // Case sizes are rounded to whole numbers, halves away from zero.
            fileModel.CaseWidth = Math.Round(fileModel.CaseWidth, 0, MidpointRounding.AwayFromZero);
            fileModel.CaseLength = Math.Round(fileModel.CaseLength, 0, MidpointRounding.AwayFromZero);
            fileModel.CaseHeight = Math.Round(fileModel.CaseHeight, 0, MidpointRounding.AwayFromZero);
        }
    }
}
