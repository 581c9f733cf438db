// The photometry-export verb: an article of a catalogue database exported as photometry files
// (025 with 005, written through the PhotometrySuite stand-in).
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dial.Infrastructure.Logging.Impl;
using Dial.PhotometryExport.Import.Abstractions;
using Dial.PhotometryExport.Import.Structure;
using Dial.PhotometryExport.Model.Enumerations;
using Dial.PhotometryExport.PhotometrySuiteWrapping;
using Structure;
using StructureEnums;
using File = Structure.File;
using ImportModule = Dial.PhotometrySuite.Import.Module;

namespace Examples
{
    internal static partial class Program
    {
        // Creates the catalogue database when it does not exist yet, with an article whose data
        // item (600 x 300 x 80 mm) has a light-emitting object with a stored LDT file, turned 30°
        // (RotZ), and a lamp (2 x 1500 lm). Exports the first article of the catalogue into the
        // folder as LDT and IES, as the catalogue app does, and prints what each written file says.
        private static int PhotometryExport(string catalogue, string folder)
        {
            if (!System.IO.File.Exists(catalogue))
            {
                using (DBA dba = CreateCatalogue(catalogue))
                {
                    Console.WriteLine($"saved article node {dba.SaveSimpleLuminaire(CreateArticleWithPhotometry(dba), true)}");
                    dba.CloseDBConnection();
                }
            }

            Directory.CreateDirectory(folder);
            using (var dba = new DBA(catalogue))
            {
                dba.OpenDBConnection();
                int id;
                using (DataTable luminaires = dba.GetLuminaireTable())
                {
                    id = Convert.ToInt32(luminaires.Rows[0]["ArticleNodeID"]);
                }

                Article article = dba.GetLuminaireUsingFileCache(id, 0);
                dba.CloseDBConnection();

                var settings = new ExportSettings(FileType.Both, string.Empty, new DirectoryInfo(folder), 0, false, true, 0);
                foreach (var fileModel in new StructureImporter(new ConsoleLoggerFactory()).Parse(article, settings))
                {
                    new PhotometryFileWriter().Write(fileModel);
                }
            }

            foreach (string path in Directory.GetFiles(folder).OrderBy(path => path))
            {
                using (var stream = System.IO.File.OpenRead(path))
                {
                    var photometry = ImportModule.CreatePhotometryParser().Parse(stream, false, 0.05);
                    var data = photometry.ChangeModel;
                    var set = data.Equipments[0];
                    var distribution = photometry.ChangeLightDistribution;
                    Console.WriteLine($"{Path.GetFileName(path)}: {data.Manufacturer} {data.ProductNumber} {data.ProductName}, "
                        + $"luminaire {data.Length} x {data.Width} x {data.Height} mm, surface {data.Leos[0].Length} x {data.Leos[0].Width} mm, "
                        + $"{set.NumberOfLamps} x {set.LampType}: {set.TotalFlux} lm, {set.Wattage} W");
                    // An LDT file's second line is its type indicator.
                    Console.WriteLine($"  {(path.EndsWith(".ldt") ? $"type indicator {System.IO.File.ReadLines(path).ElementAt(1)}, " : string.Empty)}"
                        + $"C-planes {string.Join(" ", distribution.CAngles)}, at gamma 45: {string.Join(" ", distribution.Intensities.Select(plane => Math.Round(plane[1], 2)))} cd/klm");
                }
            }

            return 0;
        }

        // The lamp is saved on its own first, as catalogue lamps are, and linked into the article.
        private static Article CreateArticleWithPhotometry(DBA dba)
        {
            var housing = new Geometry { NodeSubType = (int)GeometrySubTypes.geoCustomGeometry, Shape3D = 1, SizeX = 0.6, SizeY = 0.3, SizeZ = 0.08 };
            var surface = new PhotometricGeometry
            {
                NodeSubType = (int)NodeSubTypes.PhotometricDataTable,
                Shape2D = 1,
                SizeX = 0.5,
                SizeY = 0.2,
                PhotoData = new PhotometryData { FluxCorrectionFactor = 1, RotZ = 30 },
                CHeights = new GeometryHeightLEO { HeightC0 = 0.01, HeightC90 = 0.01, HeightC180 = 0.01, HeightC270 = 0.01 },
            };
            surface.Files.Add(new File("panel.ldt", Encoding.UTF8.GetBytes(Ldt())) { NodeSubType = (int)NodeSubTypes.LDC });
            var equipment = new Equipment { NoLamps = 2, TotalLoad = 26 };
            var lamp = new LampGeometry();
            lamp.SetName(0, "LED 840");
            lamp.LampData.Flux = 1500;
            lamp.LampData.Power = 12.5;
            lamp.LampData.ColorTemperature = "4000K";
            lamp.LampData.ColorIndex = 80;
            lamp.ID = dba.SaveLamp(lamp, true);
            lamp.LinkOnly = true;

            var article = new Article { InternalIdentifier = "PL-600", Manufacturer = "Contoso Lighting", MountingNode = new Mounting { MountingType = 1 } };
            article.SetName(0, "Panel");
            article.SetNumber(0, "PL-600");
            article.Geometries.Add(housing);
            article.GeometryCombis.Add(LeoCombi(surface, equipment, lamp));
            return article;
        }

        // An EULUMDAT file of a C0-C180 symmetric linear panel: 1000 lm, C0 to C315, gamma 0 to 90.
        private static string Ldt()
        {
            var values = new object[]
            {
                "Photometry lab", 2, 2, 8, 45, 3, 45, "REP-7", "Panel", "PL", "panel.ldt", "2024-01-01 lab",
                600, 300, 80, 500, 200, 0, 0, 0, 0, 100, 80, 1, 0,
                1, 1, "LED", 1000, "4000K", "80", 12,
            }.Concat(Enumerable.Repeat((object)0.5, 10))
                .Concat(new object[] { 0, 45, 90, 135, 180, 225, 270, 315, 0, 45, 90 })
                .Concat(new object[] { 300, 200, 10, 300, 220, 8, 300, 240, 6, 300, 260, 4, 300, 280, 2 });
            return string.Join("\r\n", values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture))) + "\r\n";
        }
    }
}
