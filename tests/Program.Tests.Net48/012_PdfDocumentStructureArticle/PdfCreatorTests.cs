/*
 * Tests PdfCreator against the catalogue database that TestCatalogue provides. SaveArticle builds
 * an article with an IP design category and two groups. The complete version also has a picture, a
 * geometry, a light-emitting object with an LDT file, one lamp and two search attributes. The
 * article is saved and read back through Dba, so the PDF is made from stored data. The complete
 * article must produce a datasheet with its texts, photometry label, lamp line, chosen group and
 * manufacturer details and no logged errors, while the plain one still produces a datasheet but
 * logs that the PDF article could not be built.
 */
using System;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dial.Data.OleDatabases;
using PdfDocument.Model;
using PdfDocument.StructureArticle;
using Structure;
using StructureEnums;
using Xunit;
using File = Structure.File;

namespace Program.Tests.Net48.PdfDocumentStructureArticle
{
    public class PdfCreatorTests : TestCatalogue
    {
        private readonly ListLogger _logger = new ListLogger();

        private readonly PdfManufacturerInfo _manufacturer = new PdfManufacturerInfo
        {
            ManufacturerName = "Contoso Lighting",
            ManufacturerAddress = "1 Light Street, Lightville",
            ManufacturerMail = "info@contoso.example"
        };

        [Fact]
        public void WritesTheDatasheetOfAStoredArticleWithTheGroupLineAskedFor()
        {
            var article = SaveArticle(complete: true);
            var pdf = Path.Combine(Folder, "Datasheet.pdf");

            // With these arguments, the Designapplication group "Office lighting" appears and the
            // Fields group "Downlights" does not, as the assertions below show.
            new PdfCreator(Dba, _manufacturer, _logger).CreatePdf(article, 0, pdf, true, false);

            var text = TestPdf.Text(pdf);
            // "Dimensions: 200x200x90" matches the 0.2 and 0.09 sizes in metres, "C0 - C180" comes
            // from the LDT photometry, and "1x LED 830: 20W" comes from one lamp with a total load
            // of 20.
            foreach (var line in new[] { "Downlight 200", "DL-200-830", "IP65", "Dimensions: 200x200x90", "C0 - C180",
                "1x LED 830: 20W", "Office lighting", "Contoso Lighting", "1 Light Street, Lightville", "info@contoso.example" })
            {
                Assert.Contains(line, text);
            }

            Assert.DoesNotContain("Downlights", text);
            Assert.Empty(_logger.Errors);
        }

        [Fact]
        public void WritesADatasheetForAnArticleWithoutPictureOrPhotometry()
        {
            var article = SaveArticle(complete: false);
            var pdf = Path.Combine(Folder, "Plain.pdf");

            // Uses the default arguments for the optional parameters.
            new PdfCreator(Dba, _manufacturer, _logger).CreatePdf(article, 0, pdf);

            var text = TestPdf.Text(pdf);
            Assert.Contains("DL-200-830", text);
            // Without photometry there is no C-plane label.
            Assert.DoesNotContain("C0 - C180", text);
            // The missing parts make building the PDF model log one error starting "Can't create
            // PdfArticle", yet the datasheet is still written.
            Assert.StartsWith("Can't create PdfArticle", Assert.Single(_logger.Errors));
        }

        /// <summary>
        /// An article named Downlight 200 with its IP design category and two groups; complete, it
        /// also has its diameter and height as search attributes, a picture, and a light-emitting
        /// object with an LDT file and one lamp. Read back from the database.
        /// </summary>
        private Article SaveArticle(bool complete)
        {
            // The category node and its language-dependent name are saved before the article.
            // LinkOnly is set once the node has an ID, in the same order SaveGroup uses for
            // groups. Its name "65" appears as IP65 in the PDF.
            var ip = new DesignCategory((int)NodeSubTypes.DCIP);
            ip.ID = Dba.CreateNewNode((int)NodeTypes.DesignCategory, (int)NodeSubTypes.DCIP, string.Empty);
            ip.SetName(0, "65");
            Dba.SaveLangDepInfoList(ip, false);
            ip.LinkOnly = true;

            var article = new Article { InternalIdentifier = "DL-200-830", Manufacturer = "Contoso Lighting" };
            article.SetName(0, "Downlight 200");
            article.SetNumber(0, "DL-200-830");
            article.DesignCategories.Add(ip);
            article.Groups.Add(SaveGroup(NodeSubTypes.Designapplication, "Office lighting"));
            article.Groups.Add(SaveGroup(NodeSubTypes.Fields, "Downlights"));

            if (complete)
            {
                // TestPdf.Png supplies real image bytes, so the picture can be embedded.
                article.Files.Add(new File("downlight.png", TestPdf.Png()) { NodeSubType = (int)StructureEnums.Node.TreeFileType.Picture });

                // The light-emitting object carries the photometric data and the LDT file.
                var leo = new PhotometricGeometry { NodeSubType = (int)NodeSubTypes.PhotometricDataTable, PhotoData = new PhotometryData(), CHeights = new GeometryHeightLEO() };
                leo.Files.Add(new File("downlight.ldt", Ldt()) { NodeSubType = (int)NodeSubTypes.PhotometryFile });

                article.Geometries.Add(new Geometry { NodeSubType = (int)NodeSubTypes.Default, SizeX = 0.2, SizeY = 0.2, SizeZ = 0.09 });
                // Ties the LEO to equipment with one lamp and a total load of 20, which gives the
                // "1x LED 830: 20W" line.
                article.GeometryCombis.Add(LeoCombi(leo, new Equipment { NoLamps = 1, TotalLoad = 20 }, SaveLamp("LED 830", 20, 2000)));
            }

            // The returned id is the article node, used both for the attribute rows and for
            // reading the article back.
            int id = Dba.SaveSimpleLuminaire(article, true);
            if (complete)
            {
                // Attributes are inserted after the save because they need the article node id.
                // The values 0.2 and 0.09 match the geometry's diameter and height.
                SaveAttribute(id, 1, "9e40b171b6f840afa4bb35c3de401aa3", 0.2);
                SaveAttribute(id, 2, "3e76e2c678d54090ad506d147a37df5e", 0.09);
            }

            // Reading the article back gives it as stored, including its files and links.
            return Dba.GetLuminaireUsingFileCache(id, 0);
        }

        private Group SaveGroup(NodeSubTypes subType, string name)
        {
            var group = new Group { NodeSubType = (int)subType };
            // The group name is stored as language-dependent information for language 0.
            group.ContentList.Add(new NumberedObject
            {
                Content = new LanguageDependentInformation { InformationTypeID = (int)InfoTypes.INFOTYPE_GROUPNAME, DialDefined = 1, LangID = 0, Content = name }
            });
            // The group is saved first and then marked LinkOnly, so the article links to this
            // existing node.
            group.ID = Dba.SaveGroup(group, true);
            group.LinkOnly = true;
            return group;
        }

        private void SaveAttribute(int articleNodeId, int attributeId, string replicationId, double value)
        {
            // Two inserts: first the attribute definition, then the article's value for it. The
            // bracketed parameter names match the placeholders in the SQL.
            Dba.ExecuteDBNonQuery("INSERT INTO LS_Attribute (AttributeID, ReplicationId) VALUES ([AttributeID:], [ReplicationId:])",
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("[AttributeID:]", OleDbType.Integer, attributeId),
                    new("[ReplicationId:]", OleDbType.VarChar, replicationId)
                });
            Dba.ExecuteDBNonQuery("INSERT INTO LS_AttributeValues (ArticleNodeId, AttributeID, SingleValue) VALUES ([ArticleNodeId:], [AttributeID:], [SingleValue:])",
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("[ArticleNodeId:]", OleDbType.Integer, articleNodeId),
                    new("[AttributeID:]", OleDbType.Integer, attributeId),
                    new("[SingleValue:]", OleDbType.Double, value)
                });
        }

        /// <summary>
        /// A rotationally symmetric EULUMDAT file: one C plane, gamma 0, 90 and 180, one lamp set.
        /// </summary>
        private static byte[] Ldt()
        {
            // Header and lamp-set values come first, followed by ten entries of 0.5 and a final
            // block of values. Each value becomes one line.
            var lines = new object[]
            {
                "Contoso Lighting", 1, 1, 1, 0, 3, 90, "R-200", "Downlight 200", "DL-200-830", "downlight.ldt", "2024-01-01",
                200, 0, 90, 180, 0, 0, 0, 0, 0, 100, 80, 1, 0,
                1, 1, "LED", 2000, "3000K", "80", 20
            }.Concat(Enumerable.Repeat((object)0.5, 10)).Concat(new object[] { 0, 0, 90, 180, 250, 0, 0 });
            // The invariant culture keeps 0.5 from being written with a comma. Every line,
            // including the last, ends with CRLF.
            return Encoding.ASCII.GetBytes(string.Join("\r\n", lines.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))) + "\r\n");
        }
    }
}
