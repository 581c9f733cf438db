// Stand-in for the report engine's picture drawing (Stimulsoft.Drawing.Imaging): draws a picture
// value of a report, a base64 bitmap or an SVG drawing (plain or base64), into a box of a PDF
// page, keeping its aspect ratio.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PdfSharpCore.Drawing;

namespace Stimulsoft.Drawing.Imaging
{
    internal static class StiImageDrawer
    {
        private static readonly Regex Number = new Regex(@"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");
        private static readonly Regex PathToken = new Regex(@"[A-Za-z]|[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");
        private static readonly Regex Transform = new Regex(@"(\w+)\s*\(([^)]*)\)");

        /// <summary>
        /// Returns the size drawn.
        /// </summary>
        public static XSize Draw(XGraphics graphics, string picture, XRect box, XFont font)
        {
            var text = picture.TrimStart();
            if (!text.StartsWith("<"))
            {
                var bytes = Convert.FromBase64String(picture);
                if (bytes.Length == 0 || bytes[0] != '<')
                {
                    using (var image = XImage.FromStream(() => new MemoryStream(bytes)))
                    {
                        var size = Fit(image.PointWidth, image.PointHeight, box);
                        graphics.DrawImage(image, box.X, box.Y, size.Width, size.Height);
                        return size;
                    }
                }

                text = Encoding.UTF8.GetString(bytes);
            }

            var svg = XDocument.Parse(text).Root;
            var viewBox = Numbers(Attribute(svg, "viewBox"));
            var width = viewBox.Length == 4 ? viewBox[2] : Length(svg, "width", box.Width);
            var height = viewBox.Length == 4 ? viewBox[3] : Length(svg, "height", box.Height);
            var fitted = Fit(width, height, box);

            var state = graphics.Save();
            graphics.TranslateTransform(box.X, box.Y);
            graphics.ScaleTransform(fitted.Width / width);
            if (viewBox.Length == 4)
            {
                graphics.TranslateTransform(-viewBox[0], -viewBox[1]);
            }

            DrawChildren(graphics, svg, new Style { Fill = XColors.Black, StrokeWidth = 1, FontSize = font.Size }, font);
            graphics.Restore(state);
            return fitted;
        }

        private class Style
        {
            public XColor? Fill;
            public XColor? Stroke;
            public double StrokeWidth;
            public double FontSize;
            public string Anchor;
        }

        private static void DrawChildren(XGraphics graphics, XElement parent, Style style, XFont font)
        {
            foreach (var element in parent.Elements())
            {
                var own = StyleOf(element, style);
                var state = graphics.Save();
                ApplyTransform(graphics, Attribute(element, "transform"));
                var pen = own.Stroke.HasValue ? new XPen(own.Stroke.Value, own.StrokeWidth) : null;
                var brush = own.Fill.HasValue ? new XSolidBrush(own.Fill.Value) : null;
                double Get(string name) => Length(element, name, 0);

                switch (element.Name.LocalName)
                {
                    case "g":
                    case "svg":
                        DrawChildren(graphics, element, own, font);
                        break;
                    case "line":
                        if (pen != null)
                        {
                            graphics.DrawLine(pen, Get("x1"), Get("y1"), Get("x2"), Get("y2"));
                        }
                        break;
                    case "rect":
                        DrawShape(graphics, pen, brush, p => p.AddRectangle(Get("x"), Get("y"), Get("width"), Get("height")));
                        break;
                    case "circle":
                        DrawShape(graphics, pen, brush, p => p.AddEllipse(Get("cx") - Get("r"), Get("cy") - Get("r"), 2 * Get("r"), 2 * Get("r")));
                        break;
                    case "ellipse":
                        DrawShape(graphics, pen, brush, p => p.AddEllipse(Get("cx") - Get("rx"), Get("cy") - Get("ry"), 2 * Get("rx"), 2 * Get("ry")));
                        break;
                    case "polyline":
                    case "polygon":
                        var n = Numbers(Attribute(element, "points"));
                        var points = Enumerable.Range(0, n.Length / 2).Select(i => new XPoint(n[2 * i], n[2 * i + 1])).ToArray();
                        if (points.Length > 1)
                        {
                            DrawShape(graphics, pen, brush, p =>
                            {
                                p.AddLines(points);
                                if (element.Name.LocalName == "polygon")
                                {
                                    p.CloseFigure();
                                }
                            });
                        }
                        break;
                    case "path":
                        DrawShape(graphics, pen, brush, p => AddPath(p, Attribute(element, "d")));
                        break;
                    case "text":
                        if (brush != null && element.Value.Trim().Length > 0)
                        {
                            var textFont = new XFont(font.FontFamily.Name, own.FontSize, XFontStyle.Regular, font.PdfOptions);
                            var x = Get("x");
                            var textWidth = graphics.MeasureString(element.Value.Trim(), textFont).Width;
                            x -= own.Anchor == "middle" ? textWidth / 2 : own.Anchor == "end" ? textWidth : 0;
                            graphics.DrawString(element.Value.Trim(), textFont, brush, x, Get("y"));
                        }
                        break;
                }

                graphics.Restore(state);
            }
        }

        private static void DrawShape(XGraphics graphics, XPen pen, XBrush brush, Action<XGraphicsPath> build)
        {
            if (pen == null && brush == null)
            {
                return;
            }

            var path = new XGraphicsPath();
            build(path);
            graphics.DrawPath(pen, brush, path);
        }

        /// <summary>
        /// Path data with the commands M, L, H, V, C and Z, absolute and relative; it ends at any
        /// other command.
        /// </summary>
        private static void AddPath(XGraphicsPath path, string data)
        {
            var tokens = PathToken.Matches(data ?? string.Empty).Cast<Match>().Select(m => m.Value).ToList();
            var current = new XPoint();
            var start = new XPoint();
            var command = 'M';
            var i = 0;

            double Next() => double.Parse(tokens[i++], CultureInfo.InvariantCulture);
            XPoint NextPoint(bool relative) => relative ? new XPoint(current.X + Next(), current.Y + Next()) : new XPoint(Next(), Next());

            while (i < tokens.Count)
            {
                if (char.IsLetter(tokens[i][0]))
                {
                    command = tokens[i++][0];
                }

                var relative = char.IsLower(command);
                switch (char.ToUpperInvariant(command))
                {
                    case 'M':
                        path.StartFigure();
                        current = start = NextPoint(relative);
                        command = relative ? 'l' : 'L';
                        break;
                    case 'L':
                    case 'H':
                    case 'V':
                        var upper = char.ToUpperInvariant(command);
                        var to = upper == 'L' ? NextPoint(relative)
                            : upper == 'H' ? new XPoint((relative ? current.X : 0) + Next(), current.Y)
                            : new XPoint(current.X, (relative ? current.Y : 0) + Next());
                        path.AddLine(current, to);
                        current = to;
                        break;
                    case 'C':
                        var c1 = NextPoint(relative);
                        var c2 = NextPoint(relative);
                        var end = NextPoint(relative);
                        path.AddBezier(current, c1, c2, end);
                        current = end;
                        break;
                    case 'Z':
                        path.CloseFigure();
                        current = start;
                        if (i < tokens.Count && !char.IsLetter(tokens[i][0]))
                        {
                            return;
                        }
                        break;
                    default:
                        return;
                }
            }
        }

        private static void ApplyTransform(XGraphics graphics, string transform)
        {
            foreach (Match m in Transform.Matches(transform ?? string.Empty))
            {
                var a = Numbers(m.Groups[2].Value);
                switch (m.Groups[1].Value)
                {
                    case "translate":
                        graphics.TranslateTransform(a[0], a.Length > 1 ? a[1] : 0);
                        break;
                    case "scale":
                        graphics.ScaleTransform(a[0], a.Length > 1 ? a[1] : a[0]);
                        break;
                    case "rotate":
                        graphics.RotateAtTransform(a[0], a.Length > 2 ? new XPoint(a[1], a[2]) : new XPoint());
                        break;
                    case "matrix":
                        graphics.MultiplyTransform(new XMatrix(a[0], a[1], a[2], a[3], a[4], a[5]));
                        break;
                }
            }
        }

        /// <summary>
        /// An element's presentation attributes and style declarations over its parent's.
        /// </summary>
        private static Style StyleOf(XElement element, Style parent)
        {
            var style = new Style { Fill = parent.Fill, Stroke = parent.Stroke, StrokeWidth = parent.StrokeWidth, FontSize = parent.FontSize, Anchor = parent.Anchor };
            var declarations = (Attribute(element, "style") ?? string.Empty).Split(';')
                .Select(d => d.Split(':'))
                .Where(d => d.Length == 2)
                .Select(d => new { Name = d[0].Trim(), Value = d[1].Trim() })
                .Concat(element.Attributes().Select(a => new { Name = a.Name.LocalName, Value = a.Value.Trim() }));

            foreach (var declaration in declarations)
            {
                switch (declaration.Name)
                {
                    case "fill":
                        style.Fill = Color(declaration.Value);
                        break;
                    case "stroke":
                        style.Stroke = Color(declaration.Value);
                        break;
                    case "stroke-width":
                        style.StrokeWidth = Numbers(declaration.Value).FirstOrDefault();
                        break;
                    case "font-size":
                        style.FontSize = Numbers(declaration.Value).FirstOrDefault();
                        break;
                    case "text-anchor":
                        style.Anchor = declaration.Value;
                        break;
                }
            }

            return style;
        }

        /// <summary>
        /// #rgb, #rrggbb, rgb(r, g, b) or a colour name; none (or an unknown name) is no colour.
        /// </summary>
        private static XColor? Color(string value)
        {
            if (value.StartsWith("#"))
            {
                var hex = value.Length == 4 ? string.Concat(value.Skip(1).Select(c => new string(c, 2))) : value.Substring(1);
                var rgb = int.Parse(hex, NumberStyles.HexNumber);
                return XColor.FromArgb(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
            }

            if (value.StartsWith("rgb"))
            {
                var n = Numbers(value);
                return XColor.FromArgb((int)n[0], (int)n[1], (int)n[2]);
            }

            var named = typeof(XColors).GetProperty(value, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            return (XColor?)named?.GetValue(null);
        }

        private static XSize Fit(double width, double height, XRect box)
        {
            var scale = Math.Min(box.Width / width, box.Height / height);
            return new XSize(width * scale, height * scale);
        }

        private static string Attribute(XElement element, string name) => element.Attribute(name)?.Value;

        private static double Length(XElement element, string name, double fallback) => Numbers(Attribute(element, name)).DefaultIfEmpty(fallback).First();

        private static double[] Numbers(string text) =>
            Number.Matches(text ?? string.Empty).Cast<Match>().Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
    }
}
