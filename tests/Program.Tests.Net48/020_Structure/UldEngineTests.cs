/*
 * Tests the ULD engine on a luminaire that is saved to the test catalogue and read back.
 * SaveAndReadLuminaire builds an article with a housing geometry and a light-emitting object
 * carrying an EULUMDAT file, plus a combination holding equipment and a lamp. Each test then runs
 * the engine's send, save-to-file or return-binary path on the reread article. Sends go to an
 * outbox folder that the constructor names through an environment variable and Dispose clears.
 * Failures are checked through the last error line of the engine's log, and binary results are
 * parsed back with UldCreator so their content can be compared.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using Dial.Data.OleDatabases;
using LuminaireDataTools.Impl;
using Structure;
using StructureEnums;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using Xunit;
using File = Structure.File;

namespace Program.Tests.Net48.Structure
{
    // The outbox folder is named by a process-wide environment variable: these classes run one at a time.
    [Collection("Outbox")]
    public class UldEngineTests : TestCatalogue
    {
        /// <summary>EULUMDAT of a 600 x 600 mm panel, symmetric to C0-C180, one LED of 3000 lm.</summary>
        private const string Ldt =
            "Contoso Lighting\n1\n2\n4\n90\n3\n45\nREP-7\nPanel\nPN-600\npanel.ldt\n2024-01-01\n" +
            "600\n600\n50\n580\n580\n0\n0\n0\n0\n100\n80\n1\n0\n" +
            "1\n1\nLED\n3000\n4000K\n80\n30\n" +
            "0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n" +
            "0\n90\n180\n270\n0\n45\n90\n";

        /// <summary>
        /// Nine values, because the header declares symmetry to C0-C180: only C0, C90 and C180 are
        /// stored, each at gamma 0, 45 and 90. The highest value, 320, is C180 at gamma 0, and the
        /// first test reads it back as the maximum.
        /// </summary>
        private const string Intensities = "300\n200\n10\n310\n190\n5\n320\n180\n0\n";

        /// <summary>
        /// Lies inside the test folder, and Ulds lists it to prove that nothing was sent.
        /// </summary>
        private readonly string _outbox;

        public UldEngineTests()
        {
            _outbox = Path.Combine(Folder, "outbox");
            // Set per instance so every test's sends land in its own folder.
            Environment.SetEnvironmentVariable("DIAL_COMMUNICATION_OUTBOX", _outbox);
        }

        public override void Dispose()
        {
            // Cleared before the base disposal, so the variable never keeps naming the folder of a
            // finished test.
            Environment.SetEnvironmentVariable("DIAL_COMMUNICATION_OUTBOX", null);
            base.Dispose();
        }

        // A housing (the data item) and a LEO with its photometry file and, in a combination below
        // it, an equipment with a lamp saved before and linked.
        private Article SaveAndReadLuminaire(string intensities, Action<Article> change = null)
        {
            // The PosZ of -0.02 reappears as the Z position of the ULD light-emitting object.
            var surface = new PhotometricGeometry
            {
                NodeSubType = (int)NodeSubTypes.PhotometricDataTable,
                PartName = "LEO 1",
                PhotoData = new PhotometryData { PosZ = -0.02 },
                CHeights = new GeometryHeightLEO()
            };
            // The file is the fixed header followed by the caller's intensities, so a test can
            // swap in its own distribution, such as an all-zero one.
            surface.Files.Add(new File("panel.ldt", Encoding.ASCII.GetBytes(Ldt + intensities)) { NodeSubType = (int)NodeSubTypes.LDC });

            var article = new Article { InternalIdentifier = "PN-600", Manufacturer = "Contoso Lighting" };
            article.SetName(0, "Panel");
            article.SetNumber(0, "PN-600");
            article.Geometries.Add(new Geometry { NodeSubType = (int)GeometrySubTypes.geoCustomGeometry, Shape3D = 1, SizeX = 0.6, SizeY = 0.6, SizeZ = 0.05 });
            // The equipment's 2 and 60 come back as two lamps on 60 W, and with the 3000 lm lamp
            // they give 6000 lm in total.
            article.GeometryCombis.Add(LeoCombi(surface, new Equipment(-1, 2, 60), SaveLamp("LED 840", 0, 3000)));
            // Runs before saving, so whatever it adds is stored in the catalogue and read back
            // with the article.
            change?.Invoke(article);
            // Tests work on the article as the catalogue returns it after saving, not on the
            // object built here.
            return Dba.GetLuminaireUsingFileCache(Dba.SaveSimpleLuminaire(article, true), 2057);
        }

        private static string LastLoggedError()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RalneRen");
            // Takes the most recently written engine log; Last throws if the folder holds none.
            string log = Directory.GetFiles(folder, "*UldEngine.log").OrderBy(System.IO.File.GetLastWriteTimeUtc).Last();
            // The last line that starts with the error prefix; Last throws if the log has no such
            // line.
            return System.IO.File.ReadAllLines(log).Last(l => l.StartsWith("Errormessage: "));
        }

        /// <summary>
        /// A missing folder counts as no files, since a refused send may never create the outbox.
        /// </summary>
        private static string[] Ulds(string outbox) => Directory.Exists(outbox) ? Directory.GetFiles(outbox, "*.uld") : new string[0];

        [Fact]
        public void ArticleIsRefusedByTheManufacturerCheckForSendingAndSavingAndItsUldHoldsTheArticle()
        {
            Article article = SaveAndReadLuminaire(Intensities);
            // The photometry is valid, so the refusals below come from the manufacturer check and
            // not from the light distribution.
            Assert.False(ULDEngine.HasArticleInvalidPhotometries(article));

            // The send path does not throw: it writes nothing to the outbox and logs the reason
            // instead.
            ULDEngine.CreateULDAndSendToProject(article, false, true);
            Assert.Empty(Ulds(_outbox));
            Assert.Contains("not sent to the project: InvalidProduct", LastLoggedError());

            string file = Path.Combine(Folder, "panel.uld");
            Assert.Contains("not saved to the file: InvalidProduct",
                Assert.Throws<InvalidOperationException>(() => ULDEngine.CreateULDAndSaveToFile(article, file)).Message);
            Assert.False(System.IO.File.Exists(file));

            using (var creator = new UldCreator())
            {
                // Returning the binary skips that check, so the ULD can still be parsed and its
                // article inspected.
                Assert.True(creator.TryCreateUldFromBinary(ULDEngine.CreateULDAndReturnSafearray(article), out IUldProduct product));
                Assert.NotEqual(0, product.ArticleId);
                Assert.Equal("Contoso Lighting", product.Manufacturer);
                IUldDataItem dataItem = product.DataItems.Single();
                Assert.Equal("PN-600", dataItem.Texts.Single().ArticleNo);
                Assert.Equal(new[] { 0.6, 0.6, 0.05 }, new[] { dataItem.Size.X, dataItem.Size.Y, dataItem.Size.Z });
                var leo = dataItem.LightEmittingObjs.Single();
                Assert.Equal("LEO 1", leo.Name);
                Assert.Equal(-0.02, leo.Position.Z);
                // The catalogue's lamps replace the file's: two lamps of 3000 lm on 60 W.
                var lamps = leo.LampDatas.Single();
                Assert.Equal(new[] { 2, 6000, 60.0 }, new[] { lamps.NoLamps, lamps.TotalFlux, lamps.TotalLoad });
                // All four C planes are present, even though the file stores only three of them.
                Assert.Equal(new double[] { 0, 90, 180, 270 }, leo.PhotometricObject.CAngles);
                Assert.Equal(320, leo.PhotometricObject.IntensityValues.Max());
            }
        }

        [Fact]
        public void FilterOfTheLightEmittingObjectIsReadWithItsSpectrumAndWrittenIntoItsUld()
        {
            // Three points from 380 to 780 nm; the ULD holds 81 values, i.e. (780 − 380) / 5 + 1,
            // so index 40 is 580 nm and carries 0.9.
            var filter = new Filter { SpectrumRef = new Spectrum(Dba.GetNextFreeID("Spectrum"), "Amber", "380 0.05\n580 0.9\n780 0.95") };
            filter.SetName(0, "Amber filter");
            filter.ID = Dba.SaveFilter(filter, false);
            filter.LinkOnly = true;
            Article article = SaveAndReadLuminaire(Intensities, a => a.GeometryCombis[0].Geometries.Add(filter));

            Filter read = Assert.Single(article.GeometryCombis[0].Geometries.OfType<Filter>());
            // The filter comes back from the catalogue with its spectrum's label and content.
            Assert.Equal(("Amber", "380 0.05\n580 0.9\n780 0.95"), (read.SpectrumRef.Label, read.SpectrumRef.Content));
            using (var creator = new UldCreator())
            {
                Assert.True(creator.TryCreateUldFromBinary(ULDEngine.CreateULDAndReturnSafearray(article), out IUldProduct product));
                UldFilter uldFilter = Assert.Single(product.Filters);
                Assert.Equal(("Amber", 81, 0.9), (uldFilter.SpectrumName, uldFilter.Spectrum.Length, uldFilter.Spectrum[40]));
                // One relation that lists only this filter.
                Assert.Equal(new[] { uldFilter.Id }, Assert.Single(product.FilterRelations).FilterIds);
            }
        }

        [Fact]
        public void AFilterSavedWithoutASpectrumAndLinkedToTheLightEmittingObjectIsWrittenIntoItsUld()
        {
            var filter = new Filter();
            filter.SetName(0, "Clear cover");
            filter.ID = Dba.SaveFilter(filter, false);
            filter.LinkOnly = true;
            // Linked to the light-emitting object of an article read before, as the filter was
            // saved: without a spectrum (SpectrumRef null).
            Article article = SaveAndReadLuminaire(Intensities);
            article.GeometryCombis[0].Geometries.Add(filter);

            using (var creator = new UldCreator())
            {
                Assert.True(creator.TryCreateUldFromBinary(ULDEngine.CreateULDAndReturnSafearray(article), out IUldProduct product));
                UldFilter uldFilter = Assert.Single(product.Filters);
                // The ULD filter keeps the catalogue ID returned by SaveFilter.
                Assert.Equal(filter.ID, uldFilter.Id);
                Assert.Equal(new[] { uldFilter.Id }, Assert.Single(product.FilterRelations).FilterIds);
            }
        }

        [Fact]
        public void ArticleWithADarkPhotometryIsNeitherSentNorCreated()
        {
            // Every intensity is zero, which the engine counts as an invalid photometry.
            Article article = SaveAndReadLuminaire("0\n0\n0\n0\n0\n0\n0\n0\n0\n");

            Assert.True(ULDEngine.HasArticleInvalidPhotometries(article));
            ULDEngine.CreateULDAndSendToProject(article, false, true);
            Assert.Equal("Errormessage: Article has invalid photometry.", LastLoggedError());
            // With an invalid photometry the binary path returns null instead of a ULD.
            Assert.Null(ULDEngine.CreateULDAndReturnSafearray(article));
        }

        [Fact]
        public void UserDefinedInformationOfTheLuminaireBecomesAUserPropertyOfItsUld()
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, 900),
                new OleDatabaseCommandParameter("Label", OleDbType.VarChar, "Protection")
            };
            // Inserts information type 900 straight into the table with DialDefined 0, so it is a
            // user-defined type.
            Dba.ExecuteDBNonQuery("INSERT INTO InformationType (ID, Label, DialDefined) VALUES ([ID:], [Label:], 0)", parameters);
            Article article = SaveAndReadLuminaire(Intensities,
                a => a.Infos.Add(new global::Structure.Information { InformationTypeID = 900, Content = "IP65" }));

            using (var creator = new UldCreator())
            {
                Assert.True(creator.TryCreateUldFromBinary(ULDEngine.CreateULDAndReturnSafearray(article), out IUldProduct product));
                // The information's content is keyed in the ULD by the type's label, not by its
                // ID.
                Assert.Equal("IP65", product.UserProperties["Protection"]);
            }
        }
    }
}
