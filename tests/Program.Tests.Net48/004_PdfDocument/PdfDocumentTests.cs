/*
 * Tests PDF datasheet creation from an in-memory article. When there are more than ten equipment
 * entries, the list is cut to ten and the tenth slot becomes a translated "more equipment" line.
 * An article whose picture value can't be used yields a zero-length file and one logged error
 * rather than an exception. The PDF text is read back through TestPdf.Text.
 */
using System.IO;
using System.Linq;
using PdfDocument.Model;
using Xunit;

namespace Program.Tests.Net48.PdfDocument
{
    public class PdfDocumentTests : TestFolder
    {
        /// <summary>
        /// Collects logged messages so the failure test can assert on its Errors list.
        /// </summary>
        private readonly ListLogger _logger = new ListLogger();

        private readonly PdfManufacturerInfo _manufacturer = new PdfManufacturerInfo
        {
            ManufacturerName = "Lumen Works",
            ManufacturerAddress = "1 Light Street, Lightville",
            ManufacturerMail = "info@lumen.example"
        };

        [Fact]
        public void KeepsTenEquipmentsTheLastOneSayingThereAreMore()
        {
            var article = Article();
            // Eleven entries, Lamp 1 to Lamp 11, each with a matching wattage, such as Lamp 9 with
            // 9W.
            article.Equipment.AddRange(Enumerable.Range(1, 11).Select(i => new PdfEquipment { Name = "Lamp " + i, TechnicalInfo = i + "W" }));
            var path = Path.Combine(Folder, "Equipment.pdf");

            new global::PdfDocument.PdfDocument(_logger).CreatePdfAndSaveToFile(article, _manufacturer, path, null, 1033);

            var text = TestPdf.Text(path);
            // The article's own list is trimmed to ten. Lamps 1 to 9 stay and the tenth entry
            // reads "...: " plus the translation, so neither Lamp 10 nor Lamp 11 reaches the text.
            Assert.Equal(10, article.Equipment.Count);
            Assert.Contains("Lamp 9: 9W", text);
            Assert.DoesNotContain("Lamp 10", text);
            Assert.DoesNotContain("Lamp 11", text);
            Assert.Contains("...: " + Dial.PlugInComponents.Translations.Translations.LuminaireHasMoreEquipment, text);
        }

        [Fact]
        public void WritesAnEmptyFileAndLogsWhenThePdfCannotBeMade()
        {
            var article = Article();
            // A string that is not picture data makes PDF creation fail.
            article.ArticlePicture = "not a picture";
            var path = Path.Combine(Folder, "Failed.pdf");

            new global::PdfDocument.PdfDocument(_logger).CreatePdfAndSaveToFile(article, _manufacturer, path, null, 1033);

            // The file is still created, but with zero length.
            Assert.Equal(0, new FileInfo(path).Length);
            Assert.Equal("Could not create PDF", Assert.Single(_logger.Errors));
        }

        private static PdfArticle Article()
        {
            return new PdfArticle
            {
                Name = "Downlight 200",
                Number = "DL-200-830",
                IP = "IP65",
                Dimensions = "200x200x90 mm"
            };
        }
    }
}
