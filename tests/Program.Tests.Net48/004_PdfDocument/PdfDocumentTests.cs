using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using PdfDocument.Model;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Program.Tests.Net48.PdfDocument
{
    public class PdfDocumentTests : IDisposable
    {
        private const string PolarCurve = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"100\" height=\"100\">" +
            "<circle cx=\"50\" cy=\"50\" r=\"40\" fill=\"none\" stroke=\"gray\"/>" +
            "<path d=\"M50,50 L80,85 L50,95 L20,85 Z\" fill=\"none\" stroke=\"red\"/></svg>";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly ListLogger _logger = new ListLogger();

        private readonly PdfManufacturerInfo _manufacturer = new PdfManufacturerInfo
        {
            ManufacturerName = "Lumen Works",
            ManufacturerAddress = "1 Light Street, Lightville",
            ManufacturerMail = "info@lumen.example"
        };

        public PdfDocumentTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void WritesTheDatasheetWithPictureChartAndGroup()
        {
            var article = Article();
            article.Group1 = "Office lighting";
            article.ArticlePicture = Png();
            article.Ldc = PolarCurve;
            article.Equipment.Add(new PdfEquipment { Name = "1x LED 20W", TechnicalInfo = "20W \r\n2000lm" });
            var path = Path.Combine(_folder, "Datasheet.pdf");

            new global::PdfDocument.PdfDocument(_logger).CreatePdfAndSaveToFile(article, _manufacturer, path, null, 1033);

            var text = Text(path);
            foreach (var line in new[] { "Downlight 200", "DL-200-830", "Dimensions: 200x200x90 mm", "IP65", "Office lighting",
                "1x LED 20W: 20W", "Lumen Works", "1 Light Street, Lightville", "info@lumen.example" })
            {
                Assert.Contains(line, text);
            }

            Assert.Empty(_logger.Errors);
        }

        [Fact]
        public void WritesAPdfForAnArticleWithoutPictureOrPhotometry()
        {
            var bytes = new global::PdfDocument.PdfDocument(_logger).CreatePdf(Article(), _manufacturer, null, 1049);
            var path = Path.Combine(_folder, "Plain.pdf");
            File.WriteAllBytes(path, bytes);

            Assert.Contains("DL-200-830", Text(path));
        }

        [Fact]
        public void KeepsTenEquipmentsTheLastOneSayingThereAreMore()
        {
            var article = Article();
            article.Equipment.AddRange(Enumerable.Range(1, 11).Select(i => new PdfEquipment { Name = "Lamp " + i, TechnicalInfo = i + "W" }));
            var path = Path.Combine(_folder, "Equipment.pdf");

            new global::PdfDocument.PdfDocument(_logger).CreatePdfAndSaveToFile(article, _manufacturer, path, null, 1033);

            var text = Text(path);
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
            var path = Path.Combine(_folder, "Failed.pdf");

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

        private static string Png()
        {
            using (var image = new Image<Rgba32>(4, 2, new Rgba32(200, 50, 50)))
            using (var stream = new MemoryStream())
            {
                image.SaveAsPng(stream);
                return Convert.ToBase64String(stream.ToArray(), Base64FormattingOptions.InsertLineBreaks);
            }
        }

        /// <summary>
        /// The PDF's text, once pdftoppm has rendered its first page.
        /// </summary>
        private static string Text(string pdf)
        {
            Run("pdftoppm", $"-r 30 -png -f 1 -l 1 \"{pdf}\" \"{pdf}\"");
            Assert.True(new FileInfo(pdf + "-1.png").Length > 0);
            return Run("pdftotext", $"-layout \"{pdf}\" -");
        }

        private static string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private class ListLogger : ILogger
        {
            public List<string> Errors { get; } = new List<string>();

            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (logLevel == LogLevel.Error)
                {
                    Errors.Add(formatter(state, exception));
                }
            }
        }
    }
}
