using System;
using System.IO;
using System.Linq;
using PdfDocument.Model;
using Xunit;

namespace Program.Tests.Net48.PdfDocument
{
    public class PdfDocumentTests : TestFolder
    {
        private const string PolarCurve = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"100\" height=\"100\">" +
            "<circle cx=\"50\" cy=\"50\" r=\"40\" fill=\"none\" stroke=\"gray\"/>" +
            "<path d=\"M50,50 L80,85 L50,95 L20,85 Z\" fill=\"none\" stroke=\"red\"/></svg>";

        private readonly ListLogger _logger = new ListLogger();

        private readonly PdfManufacturerInfo _manufacturer = new PdfManufacturerInfo
        {
            ManufacturerName = "Lumen Works",
            ManufacturerAddress = "1 Light Street, Lightville",
            ManufacturerMail = "info@lumen.example"
        };

        [Fact]
        public void WritesTheDatasheetWithPictureChartAndGroup()
        {
            var article = Article();
            article.Group1 = "Office lighting";
            article.ArticlePicture = Convert.ToBase64String(TestPdf.Png(), Base64FormattingOptions.InsertLineBreaks);
            article.Ldc = PolarCurve;
            article.Equipment.Add(new PdfEquipment { Name = "1x LED 20W", TechnicalInfo = "20W \r\n2000lm" });
            var path = Path.Combine(Folder, "Datasheet.pdf");

            new global::PdfDocument.PdfDocument(_logger).CreatePdfAndSaveToFile(article, _manufacturer, path, null, 1033);

            var text = TestPdf.Text(path);
            foreach (var line in new[] { "Downlight 200", "DL-200-830", "Dimensions: 200x200x90 mm", "IP65", "Office lighting",
                "1x LED 20W: 20W", "Lumen Works", "1 Light Street, Lightville", "info@lumen.example" })
            {
                Assert.Contains(line, text);
            }

            Assert.Empty(_logger.Errors);
        }

        [Fact]
        public void KeepsTenEquipmentsTheLastOneSayingThereAreMore()
        {
            var article = Article();
            article.Equipment.AddRange(Enumerable.Range(1, 11).Select(i => new PdfEquipment { Name = "Lamp " + i, TechnicalInfo = i + "W" }));
            var path = Path.Combine(Folder, "Equipment.pdf");

            new global::PdfDocument.PdfDocument(_logger).CreatePdfAndSaveToFile(article, _manufacturer, path, null, 1033);

            var text = TestPdf.Text(path);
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
            article.ArticlePicture = "not a picture";
            var path = Path.Combine(Folder, "Failed.pdf");

            new global::PdfDocument.PdfDocument(_logger).CreatePdfAndSaveToFile(article, _manufacturer, path, null, 1033);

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
