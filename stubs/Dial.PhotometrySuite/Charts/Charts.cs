// Stand-in for the Dial.PhotometrySuite library's chart module: the polar chart's settings and
// the factories of the settings and the chart.
using Dial.PhotometrySuite.Charts.DataInterface;
using Dial.PhotometrySuite.Charts.Public;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Gfx.Factory;
using Dial.PhotometrySuite.Gfx.Interface;

namespace Dial.PhotometrySuite.Charts.Module
{
    public static class ChartSettings
    {
        public static IPolarLdcSettings CreateForPolarLdc() => new PolarLdcSettings();
    }

    public static class Charts
    {
        public static IPolarLdcChart CreatePolarLdcChart(IPhotometryData photometryData, IPolarLdcSettings settings)
            => new PolarLdcChart(photometryData, settings);
    }

    internal sealed class PolarLdcSettings : IPolarLdcSettings
    {
        public CanvasSize Dimensions { get; set; } = new CanvasSize(400);
        public bool ShowLegend { get; set; } = true;
        public bool ShowPlanesLegend { get; set; } = true;
        public bool ShowAngles { get; set; } = true;
        public bool ShowIntensities { get; set; } = true;
        public bool ShowValueUnit { get; set; } = true;
        public bool ShowEfficacy { get; set; } = true;
        public bool ShowEfficiency { get; set; } = true;
        public bool DrawFrame { get; set; } = true;
        public int FrameWidth { get; set; } = 1;
        public int CoordSysWidth { get; set; } = 1;
        public double FontSizeSmallInPt { get; set; } = 7;
        public double FontSizeNormalInPt { get; set; } = 9;
        public double FontSizeHugeInPt { get; set; } = 12;
        public double OtherFlux { get; set; }
    }
}

namespace Dial.PhotometrySuite.Charts.DataInterface
{
    /// <summary>Pixel size of a chart.</summary>
    public struct CanvasSize
    {
        public CanvasSize(int size)
            : this(size, size)
        {
        }

        public CanvasSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public interface IPolarLdcSettings
    {
        CanvasSize Dimensions { get; set; }

        /// <summary>The legend below the chart: planes, efficiency (LOR) and efficacy (lm/W) lines as set below.</summary>
        bool ShowLegend { get; set; }
        bool ShowPlanesLegend { get; set; }
        bool ShowEfficiency { get; set; }
        bool ShowEfficacy { get; set; }

        /// <summary>Gamma angle labels (SVG only).</summary>
        bool ShowAngles { get; set; }

        /// <summary>Intensity labels on the rings (SVG only).</summary>
        bool ShowIntensities { get; set; }

        /// <summary>The unit, cd/klm or cd (SVG only).</summary>
        bool ShowValueUnit { get; set; }
        bool DrawFrame { get; set; }
        int FrameWidth { get; set; }
        int CoordSysWidth { get; set; }
        double FontSizeSmallInPt { get; set; }
        double FontSizeNormalInPt { get; set; }
        double FontSizeHugeInPt { get; set; }

        /// <summary>When above 0, intensities are shown in cd for this lamp flux (lm) instead of cd/klm.</summary>
        double OtherFlux { get; set; }
    }
}

namespace Dial.PhotometrySuite.Charts.Public
{
    public interface IChart
    {
        IGfxBitmap Create(GfxFormat format);
    }

    public interface IPolarLdcChart : IChart
    {
    }
}
