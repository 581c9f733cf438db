/*
 * Gathers the PDF labels from the shared Translations class into a PdfTranslations object and
 * serializes it as the only element of a "Resources" array.
 */
using System;
using Newtonsoft.Json;
using PdfDocument.Model;
using Dial.PlugInComponents.Translations;

namespace PdfDocument.Repositories
{
    internal class TranslationsRepository
    {
        public string GetTranslationsJson()
        {
            var translations = new PdfTranslations()
            {
                Dimension = Translations.Dimensions,
                ErrorPdfIsOpen = Translations.PdfIsAlreadyOpen,
                NoticeCreatedByDial = Translations.CreatedByRalnerenPlugin,
                NoticeDescription = Translations.PleaseReferToTheCatalogueForFurtherInfo.Replace("\r\n",""),
                NoticeDesignSpecification = Translations.TechnicalAndDesignSpecificationsSubjectToChange.Replace("\r\n",""),
                NoticeEquipment = Translations.MultipleEquipmentAvailable,
                PdfEquipmentMultiHeadline = Translations.MultipleEquipmentHeadline,
                PdfEquipmentSingleHeadline = Translations.Equipment,
            };

            var jsonStart = "{\t\"Resources\" : [";
            var jsonEnd = "]}";

            return $"{jsonStart}{JsonConvert.SerializeObject(translations, Formatting.Indented)}{jsonEnd}";
        }
    }
}
