/*
 * Produces a PDF from an article and manufacturer data, using a Stimulsoft report loaded from an
 * embedded template. CreatePdf first trims long equipment lists. It then has the repositories
 * build three JSON strings, picks a font, and hands all four to LoadData. Finally it renders the
 * report and exports it to bytes. The single StiReport is created in the constructor and disposed
 * at the end of CreatePdf, so one instance serves one CreatePdf call. Failures are logged and
 * yield an empty array rather than an exception.
 */
using Microsoft.Extensions.Logging;
using PdfDocument.Model;
using PdfDocument.Repositories;
using Stimulsoft.Base;
using Stimulsoft.Drawing.Imaging;
using Stimulsoft.Report;
using Stimulsoft.Report.Export;
using System.Drawing;
using System;
using System.IO;
using System.Linq;

namespace PdfDocument
{
    public partial class PdfDocument : IDisposable
    {
        private readonly StiReport _report;
        private readonly ILogger _logger;

        public PdfDocument(ILogger logger)
        {
            _logger = logger;
            StiLicense.Key = "<STIMULSOFT_LICENSE_KEY>";
            StiOptions.Export.Pdf.AllowInvokeWindowsLibraries = true;

            _report = new StiReport();
            _report.Load(Resources.Resource.PdfTemplate);

        }

        public byte[] CreatePdf(PdfArticle article, PdfManufacturerInfo manufacturerInfo, string customFont, int langId)
        {
            try
            {
                // Runs first because it edits article.Equipment in place before the article is
                // serialized, so the caller's object is changed too.
                EquipmentCheck(article);

                var translationsRepository = new TranslationsRepository();
                var articleRepository = new ArticleRepository();
                var manufacturerInfoRepository = new ManufacturerInfoRepository();

                var translationJson = translationsRepository.GetTranslationsJson();
                var articleJson = articleRepository.GetArticleJson(article);
                var manufacturerInfoJson = manufacturerInfoRepository.GetManufacturerInfoJson(manufacturerInfo);
                var font = GetFont(langId, customFont);

                LoadData(articleJson, translationJson, manufacturerInfoJson, font);

                return CreateReportPdf();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Could not create PDF");
            }
            finally
            {
                // Runs whether or not the PDF was built; Dispose later makes the same call.
                _report?.Dispose();
            }

            return Array.Empty<byte>();
        }

        public void CreatePdfAndSaveToFile(PdfArticle article, PdfManufacturerInfo manufacturerInfo, string pdfFilePath, string customFont, int langId)
        {
            // When CreatePdf fails it returns an empty array, so a zero-length file is written.
            var bytes = CreatePdf(article, manufacturerInfo, customFont, langId);
            try
            {
                File.WriteAllBytes(pdfFilePath, bytes);
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Can't save pdf file. {e.Message}");
            }
        }

        private void EquipmentCheck(PdfArticle article)
        {
            // With 11 entries, removing index 9 leaves ten, and the original last entry is then
            // overwritten with "..." and a translated notice. Lists of ten or fewer entries are
            // left untouched.
            if (article.Equipment.Count > 10)
            {
                article.Equipment.RemoveAt(9);

                article.Equipment.Last().Name= "...";
                article.Equipment.Last().TechnicalInfo = Dial.PlugInComponents.Translations.Translations.LuminaireHasMoreEquipment;
            }
        }

        private byte[] CreateReportPdf()
        {
            using MemoryStream stream = new MemoryStream();

            var options = new StiPdfExportSettings
            {
                EmbeddedFonts = true,
                UseUnicode = true,
                ImageResolution = 300,
                ImageQuality = 1,
            };

            // Rendering must come before export, and it happens only after CreatePdf has called
            // LoadData.
            _report.Render(false);
            _report.ExportDocument(StiExportFormat.Pdf, stream, options);

            return stream.ToArray();
        }

        private string GetFont(int langId, string customFont)
        {
            if (!string.IsNullOrEmpty(customFont))
            {
                return customFont;
            }

            // A non-empty customFont skips this lookup entirely. If Arial Unicode MS is installed
            // it wins for every langId. Otherwise langId 2052, for example, yields Microsoft
            // YaHei, and any id not in the switch keeps Arial.
            bool hasArialUnicodeMs = System.Drawing.FontFamily.Families
                .Any(x => x.Name.Equals("Arial Unicode MS"));

            string result = "Arial";

            if (hasArialUnicodeMs)
            {
                result = "Arial Unicode MS";
            }
            else
            {
                switch (langId)
                {
                    case 1041:
                        result = "MS Gothic";
                        break;
                    case 1028:
                    case 2052:
                        result = "Microsoft YaHei";
                        break;
                    case 1042:
                        result = "Batang";
                        break;
                    case 1049:
                        result = "DejaVu Sans";
                        break;
                }
            }

            return result;
        }

        public void Dispose()
        {
            _report?.Dispose();
        }
    }
}
