/*
 * Builds luminaire articles in memory, each with a housing, a light-emitting surface carrying an
 * embedded LDT, and an equipment with one lamp or several lamp options. It runs them through
 * StructureImporter.Parse and PhotometryFileWriter into the test's temp folder, then parses the
 * written files back to check file names, sizes, equipment and intensities. Export lists every
 * file in the folder, so a test that exports twice must remove the first result itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Dial.Infrastructure.Logging.Impl;
using Dial.PhotometryExport.Import.Abstractions;
using Dial.PhotometryExport.Import.Structure;
using Dial.PhotometryExport.Model.Enumerations;
using Dial.PhotometryExport.PhotometrySuiteWrapping;
using Dial.PhotometrySuite.Core.Public;
using Structure;
using StructureEnums;
using Xunit;
using File = Structure.File;
using ImportModule = Dial.PhotometrySuite.Import.Module;

namespace Program.Tests.Net48.PhotometryExport
{
    /// <summary>
    /// TestFolder gives each test instance its own empty temp folder and deletes it on Dispose, so
    /// the file lists returned by Export start empty in every test.
    /// </summary>
    public class PhotometryExportTests : TestFolder
    {
        // A C0-C180 symmetric EULUMDAT file: 1000 lm, C0 to C270, gamma 0 to 90.
        private static readonly string Ldt = string.Join("\r\n",
            "Lab", "1", "2", "4", "90", "3", "45", "REP-7", "Panel", "PL", "panel.ldt", "2024-01-01 lab",
            "600", "300", "80", "500", "200", "0", "0", "0", "0", "100", "80", "1", "0",
            "1", "1", "LED", "1000", "4000K", "80", "12",
            "0.5", "0.5", "0.5", "0.5", "0.5", "0.5", "0.5", "0.5", "0.5", "0.5",
            "0", "90", "180", "270", "0", "45", "90", "300", "200", "10", "310", "190", "5", "320", "180", "0") + "\r\n";

        /// <summary>
        /// The lamp is not saved anywhere, and the name set at index 0 becomes the part of the
        /// exported file name after the underscore.
        /// </summary>
        private static LampGeometry Lamp(string name, double flux)
        {
            var lamp = new LampGeometry();
            lamp.SetName(0, name);
            lamp.LampData.Flux = flux;
            return lamp;
        }

        // A 600 x 300 x 80 mm data item with one light-emitting object (500 x 200 mm, the LDT) and an
        // equipment of two light sources: one lamp as its lamp data, more lamps as its options.
        private static Article Article(params LampGeometry[] lamps)
        {
            // Sizes are in metres: 0.5 x 0.2 is read back from the LDT as a light-emitting area of
            // 500 x 200 mm.
            var surface = new PhotometricGeometry { NodeSubType = (int)NodeSubTypes.PhotometricDataTable, Shape2D = 1, SizeX = 0.5, SizeY = 0.2, PhotoData = new PhotometryData() };
            // The LDT text is plain ASCII, so its UTF-8 bytes are the same characters the parser
            // reads back.
            surface.Files.Add(new File("panel.ldt", Encoding.UTF8.GetBytes(Ldt)) { NodeSubType = (int)NodeSubTypes.LDC });
            var lampCombi = new GeometryCombi();
            // NoLamps and TotalLoad come back as the equipment's lamp count and wattage, and the
            // total flux is the lamp count times the lamp's flux (2 x 1500 = 3000).
            lampCombi.Geometries.Add(new Equipment { NoLamps = 2, TotalLoad = 26 });
            // A single lamp sits in the combination beside the equipment, while several go into
            // one GeometryOptional, which the option test expects to yield one LDT with one
            // equipment set per lamp.
            if (lamps.Length == 1)
            {
                lampCombi.Geometries.Add(lamps[0]);
            }
            else
            {
                var options = new GeometryOptional();
                options.Geometries.AddRange(lamps);
                lampCombi.GeometryOptionals.Add(options);
            }

            var leoCombi = new GeometryCombi();
            leoCombi.Geometries.Add(surface);
            leoCombi.GeometryCombis.Add(lampCombi);
            // The manufacturer and the number at index 0 reappear in the LDT, and the number
            // starts the file name.
            var article = new Article { Manufacturer = "Contoso", MountingNode = new Mounting { MountingType = 1 } };
            article.SetNumber(0, "PL-600");
            // The housing's SizeX of 0.6 is read back as the LDT width of 600 mm and its SizeY of
            // 0.3 as the length of 300 mm.
            article.Geometries.Add(new Geometry { NodeSubType = (int)GeometrySubTypes.geoCustomGeometry, Shape3D = (int)Shape3D.Rectangle1, SizeX = 0.6, SizeY = 0.3, SizeZ = 0.08 });
            article.GeometryCombis.Add(leoCombi);
            return article;
        }

        /// <summary>
        /// The rotation is passed as the last ExportSettings argument, and the names are sorted so
        /// the assertions do not depend on the order in which the files were written.
        /// </summary>
        private string[] Export(Article article, FileType fileType, double rotation = 0)
        {
            var settings = new ExportSettings(fileType, string.Empty, new DirectoryInfo(Folder), 0, false, true, rotation);
            foreach (var fileModel in new StructureImporter(new ConsoleLoggerFactory()).Parse(article, settings))
            {
                new PhotometryFileWriter().Write(fileModel);
            }

            return Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
        }

        private IPhotometryData Read(string fileName)
        {
            using (var stream = System.IO.File.OpenRead(Path.Combine(Folder, fileName)))
            {
                return ImportModule.CreatePhotometryParser().Parse(stream, false, 0.05);
            }
        }

        /// <summary>
        /// Saving through the catalogue and loading it back via the file cache checks that export
        /// works on a luminaire as the database returns it.
        /// </summary>
        [Fact]
        public void AnArticleOfACatalogueExportsOneLdtNamedByThePatternWithItsGeometryAndFlux()
        {
            string catalogue = Path.Combine(Folder, "Catalogue.dxb");
            DBA.CreateDatabaseFromTemplate(catalogue);
            Article article;
            using (var dba = new DBA(catalogue))
            {
                dba.OpenDBConnection();
                var lamp = Lamp("LED 840", 1500);
                // The lamp is stored as its own node first and its ID kept, so that with LinkOnly
                // set the luminaire only links to it.
                lamp.ID = dba.SaveLamp(lamp, true);
                lamp.LinkOnly = true;
                article = dba.GetLuminaireUsingFileCache(dba.SaveSimpleLuminaire(Article(lamp), true), 0);
                dba.CloseDBConnection();
            }

            // The catalogue file is gone before the export runs, so the export can only use the
            // loaded article.
            System.IO.File.Delete(catalogue);
            Assert.Equal(new[] { "PL-600_LED 840.ldt" }, Export(article, FileType.Ldt));

            var ldt = Read("PL-600_LED 840.ldt").ChangeModel;
            Assert.Equal(new object[] { "Contoso", "PL-600", 300.0, 600.0, 80.0, 200.0, 500.0 },
                new object[] { ldt.Manufacturer, ldt.ProductNumber, ldt.Length, ldt.Width, ldt.Height, ldt.Leos[0].Length, ldt.Leos[0].Width });
            Assert.Equal(new object[] { 2, "LED 840", 3000.0, 26.0 },
                new object[] { ldt.Equipments[0].NumberOfLamps, ldt.Equipments[0].LampType, ldt.Equipments[0].TotalFlux, ldt.Equipments[0].Wattage });

            // A housing of the YZ trapeze shape takes its length from Y, as do its surface's sizes.
            article.Geometries.Single(g => g.Shape3D == (int)Shape3D.Rectangle1).Shape3D = (int)Shape3D.YZTrapeze;
            // The first export's file is removed so the file read next is the one written by the
            // second export.
            System.IO.File.Delete(Path.Combine(Folder, "PL-600_LED 840.ldt"));
            Export(article, FileType.Ldt);
            ldt = Read("PL-600_LED 840.ldt").ChangeModel;
            // The trapeze housing gives exactly the same dimensions as the rectangular one.
            Assert.Equal(new[] { 300.0, 600.0, 80.0, 200.0, 500.0 }, new[] { ldt.Length, ldt.Width, ldt.Height, ldt.Leos[0].Length, ldt.Leos[0].Width });
        }

        [Fact]
        public void LampOptionsShareOneLdtButGetOneIesEach()
        {
            var files = Export(Article(Lamp("LED 830", 1200), Lamp("LED 840", 1500)), FileType.Both);

            // Two lamp options give two IES files, one per lamp, but only one LDT.
            Assert.Equal(new[] { "PL-600_LED 830.ies", "PL-600_LED 840.ies", "PL-600_LED 840.ldt" }, files);
            // Equipment sets follow the option order: 2 x 1200 = 2400 and 2 x 1500 = 3000.
            Assert.Equal(new[] { 2400.0, 3000.0 }, Read("PL-600_LED 840.ldt").ChangeModel.Equipments.Select(set => set.TotalFlux));
            // The IES of the LED 830 option carries that option's total of 2 lamps x 1200 lm.
            Assert.Equal(2400, Read("PL-600_LED 830.ies").ChangeLightDistribution.Flux, 6);
        }

        [Fact]
        public void TheSettingsRotationTurnsTheDistributionOnTheFilesPlanesAndKeepsTheRestOfTheFile()
        {
            Export(Article(Lamp("LED 840", 1500)), FileType.Ldt, 30);

            // The type indicator (1) stays, and so do the planes: C0 lies two thirds of the way from
            // the turned C270 (at C300) to the turned C0 (at C30).
            Assert.Equal("1", System.IO.File.ReadLines(Path.Combine(Folder, "PL-600_LED 840.ldt")).ElementAt(1));
            var distribution = Read("PL-600_LED 840.ldt").ChangeLightDistribution;
            Assert.Equal(new double[] { 0, 90, 180, 270 }, distribution.CAngles);
            // The turned C270 plane holds 310, 190 and 5, and the turned C0 holds 300, 200 and 10,
            // so C0 becomes 310 + 2/3 x (300 - 310) = 303.333, then 196.667 and 8.333.
            Assert.Equal(new[] { 303.333, 196.667, 8.333 }, distribution.Intensities[0].Select(i => Math.Round(i, 3)));
        }

        [Fact]
        public void AFileTypeOtherThanLdtOrIesIsRefused()
        {
            // A file type of 0 is neither Ldt nor Ies.
            var settings = new ExportSettings(0, string.Empty, new DirectoryInfo(Folder), 0, false, true, 0);

            // The result of Parse is never enumerated, so the exception has to come from the Parse
            // call itself.
            Assert.Throws<InvalidOperationException>(() => new StructureImporter(new ConsoleLoggerFactory()).Parse(Article(Lamp("LED 840", 1500)), settings));
        }
    }
}
