// Stand-in for the report engine's export format and PDF export settings
// (Stimulsoft.Report.StiExportFormat, Stimulsoft.Report.Export.StiPdfExportSettings).
namespace Stimulsoft.Report
{
    public enum StiExportFormat
    {
        Pdf
    }
}

namespace Stimulsoft.Report.Export
{
    /// <summary>
    /// Fonts are always embedded by the PDF writer; UseUnicode chooses Unicode text encoding over
    /// WinAnsi. Pictures are embedded as they are, so resolution and quality change nothing here.
    /// </summary>
    public class StiPdfExportSettings
    {
        public bool EmbeddedFonts { get; set; }
        public bool UseUnicode { get; set; }
        public float ImageResolution { get; set; }
        public float ImageQuality { get; set; }
    }
}
