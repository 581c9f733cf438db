/*
 * Turns the binary content of a Structure.File into strings for the PDF: images become base64 text
 * and photometry files become a polar LDC chart in wrapped SVG form. Chart failures are logged and
 * yield null.
 */
using System.IO;
using Dial.PhotometrySuite.Charts.DataInterface;
using Dial.PhotometrySuite.Charts.Module;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Gfx.Factory;
using Dial.PhotometrySuite.Gfx.Interface;
using Dial.PhotometrySuite.Import.Public;
using Microsoft.Extensions.Logging;

namespace PdfDocument.StructureArticle;

internal class PictureRepository
{
    private ILogger _logger;

    public PictureRepository(ILogger logger)
    {
        _logger = logger;
    }

    public string GetImageAsBase64String(Structure.File file)
    {
        // InsertLineBreaks breaks the base64 text every 76 characters.
        return Convert.ToBase64String(file.BinaryContent, Base64FormattingOptions.InsertLineBreaks);
    }

    /// <summary>
    /// The chart is drawn at 550 by 550 without a frame, with every font size at 12 pt. A positive
    /// flux sets OtherFlux, and zero or less keeps the chart's default. An OverflowException is
    /// logged as an invalid photometry file and any other exception is logged generically; both
    /// cases return null.
    /// </summary>
    public string GetPolarLdcAsSvg(Structure.File file, int flux)
    {
        try
        {
            using (var memoryStream = new MemoryStream(file.BinaryContent))
            {
                var parser =
                    (IPhotometryParser)Dial.PhotometrySuite.Import.Module.CreatePhotometryParser(LorReturnMode
                        .LorAlways); // create a parser instance to run the analysis
                var settings = ChartSettings.CreateForPolarLdc();
                settings.DrawFrame = false;
                settings.FontSizeNormalInPt = 12;
                settings.FontSizeSmallInPt = 12;
                settings.FontSizeHugeInPt = 12;
                settings.Dimensions = new CanvasSize(550, 550);

                if (flux > 0)
                {
                    settings.OtherFlux = flux;
                }

                return Charts.CreatePolarLdcChart(parser.Parse(memoryStream, false, 0.05), settings)
                    .Create(GfxFormat.FormatWrappedSvg).WrappedBitmap;
            }
        }
        catch (OverflowException e)
        {
            _logger.LogError(e, "File {FileName} is not a valid photometry file.", file.FileName);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred while processing the photometry file.");
        }

        return null;
    }
}
