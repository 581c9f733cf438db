using System.Text;
using Dial.PhotometryExport.Model;
using Dial.PhotometryExport.Model.Enumerations;
using Dial.PhotometrySuite.Core;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Export.Interface.ExportFacility;
using CoreModule = Dial.PhotometrySuite.Core.Module;
using ExportModule = Dial.PhotometrySuite.Export.Module;
using ImportModule = Dial.PhotometrySuite.Import.Module;

namespace Dial.PhotometryExport.PhotometrySuiteWrapping;

/// <summary>
/// Writes a photometry file model as the files its ExportFileTypes name: an LDT (EULUMDAT) file
/// at FilePath + ".ldt", an IES (LM-63) file at FilePath + ".ies", or both. The model's photometry
/// (the content of an LDT or IES file) is read and written back with the model's texts, housing
/// and surface sizes (mm), C-plane heights, lamp sets and rotation.
/// </summary>
public class PhotometryFileWriter
{
    public void Write(PhotometryFileModel model)
    {
        if ((model.ExportFileTypes & FileType.Ldt) != 0)
        {
            Write(model, ExportModule.CreateLdtExport(), ".ldt");
        }

        if ((model.ExportFileTypes & FileType.Ies) != 0)
        {
            Write(model, ExportModule.CreateIesExport(), ".ies");
        }
    }

    private static void Write(PhotometryFileModel model, IExportFacility export, string extension)
    {
        IPhotometryData data;
        using (var stream = new MemoryStream(model.PhotometryData))
        {
            data = ImportModule.CreatePhotometryParser().Parse(stream, false, 0.05);
        }

        // A rotationally symmetric distribution looks the same turned.
        if (Math.Abs(model.G0Rotation) > double.Epsilon && data.ChangeLightDistribution.Symmetry != SymmetryType.VerticalAxis)
        {
            data = Rotate(data, model.G0Rotation);
        }

        var change = data.ChangeModel;
        change.Manufacturer = model.Manufacturer;
        change.ProductName = model.ArticleName;
        change.ProductNumber = model.ArticleNumber;
        change.Length = model.CaseLength;
        change.Width = model.CaseWidth;
        change.Height = model.CaseHeight;
        // Round housings (as wide as long) are written as cylinders, a round surface with width 0.
        change.Geometry = model.CaseShape is Shape3D.Rectangle3 or Shape3D.Sphere ? LdtGeometry.CylindricalSymCAxis : LdtGeometry.Cuboid;
        var leo = change.Leos[0];
        leo.Length = model.LeoLength;
        leo.Width = model.LeoShape == Shape2D.Circle ? 0 : model.LeoWidth;
        leo.HeightC0 = model.HeightC0;
        leo.HeightC90 = model.HeightC90;
        leo.HeightC180 = model.HeightC180;
        leo.HeightC270 = model.HeightC270;

        // One lamp set per equipment; its flux is that of all its light sources. Without
        // equipment the file's own lamp sets stay.
        if (model.EquipmentModels.Count > 0)
        {
            change.Equipments = model.EquipmentModels
                .Select(equipment => CoreModule.CreateEquipment(
                    equipment.NumberOfLightSources,
                    equipment.LampName,
                    equipment.LampFlux * equipment.NumberOfLightSources,
                    equipment.ColorTemperature,
                    equipment.ColorRenderingIndex.ToString(),
                    equipment.TotalSystemPower))
                .ToList();
        }

        if (model.OverwriteDateAndOperator)
        {
            change.Metadata.DateUser = $"{DateTime.Now:yyyy-MM-dd} / {model.Manufacturer}";
        }

        File.WriteAllBytes(model.FilePath + extension, export.ExportAsByteArray(data, Encoding.UTF8));
    }

    /// <summary>
    /// The plane measured at C lies at C + rotation in the luminaire, e.g. C0 at C90 for 90. The
    /// file keeps all but its distribution, whose planes stay at the file's angles, written without
    /// symmetry, each with the turned intensities there, linear between the two nearest turned planes.
    /// </summary>
    private static IPhotometryData Rotate(IPhotometryData data, double rotation)
    {
        var distribution = data.ChangeLightDistribution;
        var rotatedDistribution = CoreModule.CreateLightDistribution(
            string.Empty,
            distribution.CAngles,
            distribution.GAngles,
            distribution.CAngles.SelectMany(angle => Intensities(distribution, angle - rotation)).ToArray(),
            SymmetryType.None,
            distribution.Flux,
            distribution.IsAbsolute,
            0.05);
        rotatedDistribution.ConversionFactor = distribution.ConversionFactor;

        // The light-emitting object's sizes and heights are all set from the model afterwards.
        data.ChangeModel.Leos[0] = CoreModule.CreateLightEmittingObject(rotatedDistribution);
        return data;
    }

    /// <summary>
    /// The intensities at an angle of the distribution (planes sorted from 0), linear between the
    /// plane at or below it and the next one, the first again past the last.
    /// </summary>
    private static double[] Intensities(ILightDistribution distribution, double angle)
    {
        var angles = distribution.CAngles;
        angle = (angle % 360 + 360) % 360;
        int below = Array.FindLastIndex(angles, c => c <= angle);
        below = below < 0 ? angles.Length - 1 : below;
        int above = (below + 1) % angles.Length;
        double span = ((angles[above] - angles[below]) % 360 + 360) % 360;
        double t = span > 0 ? ((angle - angles[below]) % 360 + 360) % 360 / span : 0;
        return distribution.Intensities[below].Zip(distribution.Intensities[above], (from, to) => from + (to - from) * t).ToArray();
    }
}
