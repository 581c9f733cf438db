/*
 * Plain data holders that the repositories turn into JSON for the report: an article with its
 * equipment list, raw manufacturer contact fields, the contact block built from them, and the
 * translated labels. None of these classes validate or transform their values.
 */
using System.Collections.Generic;

namespace PdfDocument.Model
{
    public class PdfArticle
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public string MountigType { get; set; }
        public string Group1 { get; set; }
        public string Group2 { get; set; }
        /// <summary>
        /// Starts as an empty list so EquipmentCheck can read Count on a newly created article; it
        /// fails only if a caller sets it to null.
        /// </summary>
        public List<PdfEquipment> Equipment { get; set; } = new List<PdfEquipment>();
        public string IP { get; set; }
        public string IK { get; set; }
        public string Dimensions { get; set; }
        public string ArticlePicture { get; set; }
        public string Ldc { get; set; }
    }

    public class PdfManufacturerInfo
    {
        public string ManufacturerName { get; set; }
        public string ManufacturerAddress { get; set; }
        public string ManufacturerMail { get; set; }
        public string ManufacturerUrl { get; set; }
        public string ManufacturerPhone { get; set; }
        public string PdfLogo { get; set; }
    }

    /// <summary>
    /// Built by ManufacturerInfoRepository, which joins the contact fields into one multi-line
    /// string and copies the logo unchanged.
    /// </summary>
    public class PdfManufacturerInfoFormatted
    {
        public string ContactInformation { get; set; }
        public string PdfLogo { get; set; }
    }

    public class PdfEquipment
    {
        public string Name { get; set; }
        public string TechnicalInfo { get; set; }
    }

    class PdfTranslations
    {
        public string ErrorPdfIsOpen { get; set; }
        public string NoticeCreatedByDial { get; set; }
        public string NoticeDescription { get; set; }
        public string NoticeDesignSpecification { get; set; }
        public string NoticeEquipment { get; set; }
        public string PdfEquipmentSingleHeadline { get; set; }
        public string PdfEquipmentMultiHeadline { get; set; }
        public string Dimension { get; set; }
    }
}
