// Stand-in for the Dial.PhotometrySuite library's polar light-distribution chart: the C0-C180
// (solid) and C90-C270 (dashed) curves of the intensities over the gamma angle, on rings of equal
// intensity, as SVG text or as a PNG/JPEG/BMP/TIFF image (the image without texts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dial.PhotometrySuite.Charts.DataInterface;
using Dial.PhotometrySuite.Charts.Public;
using Dial.PhotometrySuite.Core;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Gfx.Factory;
using Dial.PhotometrySuite.Gfx.Interface;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Dial.PhotometrySuite.Charts
{
    public sealed class PolarLdcChart : IPolarLdcChart
    {
        private static readonly Rgba32 White = new Rgba32(255, 255, 255), Grid = new Rgba32(192, 192, 192),
            Black = new Rgba32(0, 0, 0), Red = new Rgba32(208, 0, 0), Blue = new Rgba32(0, 0, 208);

        private readonly IPhotometryData _data;
        private readonly IPolarLdcSettings _settings;

        internal PolarLdcChart(IPhotometryData data, IPolarLdcSettings settings)
        {
            _data = data;
            _settings = settings;
        }

        public IGfxBitmap Create(GfxFormat format)
        {
            switch (format)
            {
                case GfxFormat.Svg:
                case GfxFormat.FormatWrappedSvg:
                    return GfxBitmap.FromSvg(DrawSvg());
                case GfxFormat.Png:
                case GfxFormat.Jpeg:
                case GfxFormat.Bitmap:
                case GfxFormat.Tiff:
                    return GfxBitmap.FromImage(DrawImage(format));
                default:
                    throw new NotSupportedException($"The chart cannot be drawn as {format}.");
            }
        }

        private sealed class Layout
        {
            public int Width, Height;
            public double Cx, Cy, Radius, Max, Step, Scale;
            public double[] Gammas;
            public double[][] Planes;  // C0, C180, C90, C270
            public List<string> Legend = new List<string>();
            public double Px(double pt) => pt * 96 / 72;

            public (double X, double Y) Point(double gamma, double value, bool left)
            {
                var r = Max > 0 ? value * Scale / Max * Radius : 0;
                var a = gamma * Math.PI / 180;
                return (Cx + (left ? -1 : 1) * r * Math.Sin(a), Cy + r * Math.Cos(a));
            }
        }

        private Layout Measure(bool texts)
        {
            var s = _settings;
            var d = _data.ChangeLightDistribution;
            var layout = new Layout { Width = Math.Max(1, s.Dimensions.Width), Height = Math.Max(1, s.Dimensions.Height), Gammas = d.GAngles };
            double[] Plane(double c) => d.CAngles.Length == 0 ? new double[d.GAngles.Length]
                : d.Intensities[LightDistributionPlane(d.CAngles, c)];
            layout.Planes = new[] { Plane(0), Plane(180), Plane(90), Plane(270) };
            var flux = _data.Calculations.IntegratedFluxes.Sum;
            layout.Scale = s.OtherFlux > 0 ? s.OtherFlux / 1000 : 1;
            var unit = s.OtherFlux > 0 ? "cd" : "cd/klm";

            if (texts && s.ShowLegend)
            {
                if (s.ShowPlanesLegend)
                {
                    layout.Legend.Add("C0 - C180 (solid)");
                    layout.Legend.Add("C90 - C270 (dashed)");
                }

                var lampFlux = d.Flux * d.ConversionFactor;
                if (s.ShowEfficiency && lampFlux > 0)
                {
                    layout.Legend.Add(string.Format(CultureInfo.InvariantCulture, "\u03b7 = {0:0.#} %", flux / lampFlux * 100));
                }

                var watts = _data.ChangeModel.Equipments?.FirstOrDefault()?.Wattage ?? 0;
                if (s.ShowEfficacy && watts > 0)
                {
                    layout.Legend.Add(string.Format(CultureInfo.InvariantCulture, "{0:0.#} lm/W", flux / watts));
                }
            }

            if (texts && s.ShowValueUnit)
            {
                layout.Legend.Add(unit);
            }

            double legendHeight = layout.Legend.Count * layout.Px(s.FontSizeNormalInPt) * 1.4;
            double margin = Math.Max(4, (s.DrawFrame ? s.FrameWidth : 0) + (texts && s.ShowAngles ? layout.Px(s.FontSizeSmallInPt) * 2 : 4));
            layout.Radius = Math.Max(1, Math.Min(layout.Width, layout.Height - legendHeight) / 2 - margin);
            layout.Cx = layout.Width / 2.0;
            layout.Cy = (layout.Height - legendHeight) / 2.0;

            var max = layout.Planes.SelectMany(p => p).DefaultIfEmpty(0).Max() * layout.Scale;
            layout.Step = NiceStep(max / 5);
            layout.Max = layout.Step > 0 ? Math.Ceiling(max / layout.Step) * layout.Step : 0;
            return layout;
        }

        private static int LightDistributionPlane(double[] cAngles, double c)
            => Enumerable.Range(0, cAngles.Length).OrderBy(i => Math.Min(Math.Abs(cAngles[i] - c), 360 - Math.Abs(cAngles[i] - c))).First();

        private static double NiceStep(double raw)
        {
            if (!(raw > 0))
            {
                return 0;
            }

            var power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            var f = raw / power;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * power;
        }

        private static IEnumerable<(double X, double Y)> Curve(Layout l, double[] right, double[] left)
        {
            // Drawn from the left plane's top through nadir to the right plane's top.
            for (int g = l.Gammas.Length - 1; g >= 0; g--) yield return l.Point(l.Gammas[g], left[g], true);
            for (int g = 0; g < l.Gammas.Length; g++) yield return l.Point(l.Gammas[g], right[g], false);
        }

        private string DrawSvg()
        {
            var s = _settings;
            var l = Measure(true);
            var sb = new StringBuilder();
            string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
            string Escape(string t) => System.Security.SecurityElement.Escape(t);
            sb.Append($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{l.Width}\" height=\"{l.Height}\" viewBox=\"0 0 {l.Width} {l.Height}\">\n");
            sb.Append($"<rect x=\"0\" y=\"0\" width=\"{l.Width}\" height=\"{l.Height}\" fill=\"white\"/>\n");
            if (s.DrawFrame && s.FrameWidth > 0)
            {
                sb.Append($"<rect x=\"{F(s.FrameWidth / 2.0)}\" y=\"{F(s.FrameWidth / 2.0)}\" width=\"{F(l.Width - s.FrameWidth)}\" height=\"{F(l.Height - s.FrameWidth)}\" fill=\"none\" stroke=\"black\" stroke-width=\"{F(s.FrameWidth)}\"/>\n");
            }

            for (double ring = l.Step; l.Step > 0 && ring <= l.Max + 1e-9; ring += l.Step)
            {
                var r = ring / l.Max * l.Radius;
                sb.Append($"<circle cx=\"{F(l.Cx)}\" cy=\"{F(l.Cy)}\" r=\"{F(r)}\" fill=\"none\" stroke=\"#c0c0c0\" stroke-width=\"{F(s.CoordSysWidth)}\"/>\n");
                if (s.ShowIntensities)
                {
                    sb.Append($"<text x=\"{F(l.Cx + 2)}\" y=\"{F(l.Cy + r - 2)}\" font-size=\"{F(l.Px(s.FontSizeSmallInPt))}\" font-family=\"sans-serif\">{F(ring)}</text>\n");
                }
            }

            for (int a = 0; a < 360; a += 30)
            {
                var (x, y) = (l.Cx + l.Radius * Math.Sin(a * Math.PI / 180), l.Cy + l.Radius * Math.Cos(a * Math.PI / 180));
                sb.Append($"<line x1=\"{F(l.Cx)}\" y1=\"{F(l.Cy)}\" x2=\"{F(x)}\" y2=\"{F(y)}\" stroke=\"#c0c0c0\" stroke-width=\"{F(s.CoordSysWidth)}\"/>\n");
                if (s.ShowAngles && a <= 180)
                {
                    foreach (var side in a == 0 || a == 180 ? new[] { 1 } : new[] { 1, -1 })
                    {
                        var (tx, ty) = (l.Cx + side * (l.Radius + 4) * Math.Sin(a * Math.PI / 180), l.Cy + (l.Radius + 4) * Math.Cos(a * Math.PI / 180));
                        sb.Append($"<text x=\"{F(tx)}\" y=\"{F(ty)}\" font-size=\"{F(l.Px(s.FontSizeSmallInPt))}\" font-family=\"sans-serif\" text-anchor=\"{(a == 0 || a == 180 ? "middle" : side > 0 ? "start" : "end")}\" dominant-baseline=\"middle\">{a}\u00b0</text>\n");
                    }
                }
            }

            string Points(IEnumerable<(double X, double Y)> points) => string.Join(" ", points.Select(p => F(p.X) + "," + F(p.Y)));
            sb.Append($"<polyline points=\"{Points(Curve(l, l.Planes[0], l.Planes[1]))}\" fill=\"none\" stroke=\"#d00000\" stroke-width=\"1.5\"/>\n");
            sb.Append($"<polyline points=\"{Points(Curve(l, l.Planes[2], l.Planes[3]))}\" fill=\"none\" stroke=\"#0000d0\" stroke-width=\"1.5\" stroke-dasharray=\"6 3\"/>\n");

            var lineHeight = l.Px(s.FontSizeNormalInPt) * 1.4;
            for (int i = 0; i < l.Legend.Count; i++)
            {
                var y = l.Cy + l.Radius + (s.ShowAngles ? l.Px(s.FontSizeSmallInPt) * 2 : 4) + (i + 0.8) * lineHeight;
                sb.Append($"<text x=\"{F(l.Width / 2.0)}\" y=\"{F(y)}\" font-size=\"{F(l.Px(s.FontSizeNormalInPt))}\" font-family=\"sans-serif\" text-anchor=\"middle\">{Escape(l.Legend[i])}</text>\n");
            }

            sb.Append("</svg>\n");
            return sb.ToString();
        }

        private byte[] DrawImage(GfxFormat format)
        {
            var s = _settings;
            var l = Measure(false);
            using (var image = new Image<Rgba32>(l.Width, l.Height, White))
            {
                void Dot(double x, double y, double width, Rgba32 color)
                {
                    int half = (int)Math.Max(0, Math.Floor((width - 1) / 2));
                    for (int px = (int)Math.Round(x) - half; px <= (int)Math.Round(x) + half; px++)
                    for (int py = (int)Math.Round(y) - half; py <= (int)Math.Round(y) + half; py++)
                    {
                        if (px >= 0 && py >= 0 && px < l.Width && py < l.Height) image[px, py] = color;
                    }
                }

                void Line((double X, double Y) a, (double X, double Y) b, double width, Rgba32 color, bool dashed = false)
                {
                    var length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                    int steps = Math.Max(1, (int)Math.Ceiling(length * 2));
                    for (int i = 0; i <= steps; i++)
                    {
                        if (dashed && (i / 12) % 3 == 2) continue;
                        Dot(a.X + (b.X - a.X) * i / steps, a.Y + (b.Y - a.Y) * i / steps, width, color);
                    }
                }

                for (double ring = l.Step; l.Step > 0 && ring <= l.Max + 1e-9; ring += l.Step)
                {
                    var r = ring / l.Max * l.Radius;
                    for (int i = 0; i < 360; i++)
                    {
                        Line((l.Cx + r * Math.Sin(i * Math.PI / 180), l.Cy + r * Math.Cos(i * Math.PI / 180)),
                            (l.Cx + r * Math.Sin((i + 1) * Math.PI / 180), l.Cy + r * Math.Cos((i + 1) * Math.PI / 180)), s.CoordSysWidth, Grid);
                    }
                }

                for (int a = 0; a < 360; a += 30)
                {
                    Line((l.Cx, l.Cy), (l.Cx + l.Radius * Math.Sin(a * Math.PI / 180), l.Cy + l.Radius * Math.Cos(a * Math.PI / 180)), s.CoordSysWidth, Grid);
                }

                foreach (var (points, color, dashed) in new[] { (Curve(l, l.Planes[0], l.Planes[1]).ToList(), Red, false), (Curve(l, l.Planes[2], l.Planes[3]).ToList(), Blue, true) })
                {
                    for (int i = 1; i < points.Count; i++) Line(points[i - 1], points[i], 2, color, dashed);
                }

                if (s.DrawFrame && s.FrameWidth > 0)
                {
                    for (int w = 0; w < s.FrameWidth; w++)
                    {
                        Line((w, w), (l.Width - 1 - w, w), 1, Black);
                        Line((l.Width - 1 - w, w), (l.Width - 1 - w, l.Height - 1 - w), 1, Black);
                        Line((l.Width - 1 - w, l.Height - 1 - w), (w, l.Height - 1 - w), 1, Black);
                        Line((w, l.Height - 1 - w), (w, w), 1, Black);
                    }
                }

                using (var stream = new MemoryStream())
                {
                    switch (format)
                    {
                        case GfxFormat.Jpeg: image.SaveAsJpeg(stream); break;
                        case GfxFormat.Bitmap: image.SaveAsBmp(stream); break;
                        case GfxFormat.Tiff: image.SaveAsTiff(stream); break;
                        default: image.SaveAsPng(stream); break;
                    }

                    return stream.ToArray();
                }
            }
        }
    }
}
