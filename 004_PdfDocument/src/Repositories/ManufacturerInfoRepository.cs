/*
 * Turns raw manufacturer fields into one contact text block and serializes it, with the logo, as
 * the only element of a "Manufacturer" array. Null or whitespace fields are skipped. A blank line
 * is added only before a group that has content, and the groups come in this order: name and
 * address, then phone, then mail and URL.
 */
using System.Text;
using Newtonsoft.Json;
using PdfDocument.Model;

namespace PdfDocument.Repositories
{
    internal class ManufacturerInfoRepository
    {
        public string GetManufacturerInfoJson(PdfManufacturerInfo manufacturerInfo)
        {
            var formattedManufacturerInfo = GetFormattedManufacturerInfo(manufacturerInfo);

            var jsonStart = "{\t\"Manufacturer\" : [";
            var jsonEnd = "]}";

            return $"{jsonStart}{JsonConvert.SerializeObject(formattedManufacturerInfo, Formatting.Indented)}{jsonEnd}";
        }

        private PdfManufacturerInfoFormatted GetFormattedManufacturerInfo(PdfManufacturerInfo manufacturerInfo)
        {
            StringBuilder info = new StringBuilder();

            // A null manufacturerInfo throws here, and CreatePdf catches and logs the exception.
            if (!string.IsNullOrWhiteSpace(manufacturerInfo.ManufacturerName))
            {
                info.AppendLine(manufacturerInfo.ManufacturerName);
            }

            if (!string.IsNullOrWhiteSpace(manufacturerInfo.ManufacturerAddress))
            {
                info.AppendLine(manufacturerInfo.ManufacturerAddress);
            }

            if (!string.IsNullOrWhiteSpace(manufacturerInfo.ManufacturerPhone))
            {
                info.AppendLine("");
                info.AppendLine(manufacturerInfo.ManufacturerPhone);
            }

            // One blank line covers mail and URL together. With only a name and a URL set, the
            // block is the name, an empty line, then the URL, each ending in a newline.
            if (!string.IsNullOrWhiteSpace(manufacturerInfo.ManufacturerMail) ||
                !string.IsNullOrWhiteSpace(manufacturerInfo.ManufacturerUrl))
            {
                info.AppendLine("");

                if (!string.IsNullOrWhiteSpace(manufacturerInfo.ManufacturerMail))
                {
                    info.AppendLine(manufacturerInfo.ManufacturerMail);
                }

                if (!string.IsNullOrWhiteSpace(manufacturerInfo.ManufacturerUrl))
                {
                    info.AppendLine(manufacturerInfo.ManufacturerUrl);
                }
            }
            
            return new PdfManufacturerInfoFormatted()
            {
                ContactInformation = info.ToString(),
                PdfLogo = manufacturerInfo.PdfLogo
            };
        }
    }
}
