// Stand-in for Stimulsoft.Report's StiReport (the report engine): loads a report template (here a
// plain text one, one row a line, see 004's Resources/PdfTemplate.txt), takes the report's data
// and variables, fills the template's rows (Render) and writes them as PDF pages through
// PdfSharpCore (ExportDocument).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Stimulsoft.Drawing.Imaging;
using Stimulsoft.Report.Export;

namespace Stimulsoft.Report
{
    /// <summary>
    /// Template rows are "kind text": kind is font (the text font), heading, text, small or
    /// picture (a base64 bitmap or an SVG drawing). In the text, {Table.Column} is the value of the
    /// first row of a data table, {Table.Column.Column} repeats the row for each row of a nested
    /// table, {Name} is a variable. A row with an empty value is left out; '#' starts a comment.
    /// </summary>
    public class StiReport : IDisposable
    {
        private static readonly Regex Placeholder = new Regex(@"\{([^}]+)\}");
        private const double Margin = 50;

        private List<string> _template = new List<string>();
        private DataSet _data = new DataSet();
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        private List<KeyValuePair<string, string>> _rows;

        static StiReport()
        {
            PdfSharpCore.Fonts.GlobalFontSettings.FontResolver = new StiFontResolver();
        }

        public object this[string name]
        {
            set => _variables[name] = value;
        }

        public void Load(byte[] bytes)
        {
            _template = Encoding.UTF8.GetString(bytes).Split('\n')
                .Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#"))
                .ToList();
        }

        public void RegisterData(DataSet dataSet)
        {
            _data.Merge(dataSet);
        }

        public void Render(bool showProgress)
        {
            _rows = new List<KeyValuePair<string, string>>();
            foreach (var line in _template)
            {
                var space = line.IndexOf(' ');
                var kind = space < 0 ? line : line.Substring(0, space);
                var text = space < 0 ? string.Empty : line.Substring(space + 1);

                foreach (var filled in Fill(text))
                {
                    _rows.Add(new KeyValuePair<string, string>(kind, filled));
                }
            }
        }

        public void ExportDocument(StiExportFormat format, Stream stream, StiPdfExportSettings settings)
        {
            if (_rows == null)
            {
                throw new InvalidOperationException("The report has not been rendered.");
            }

            var options = new XPdfFontOptions(settings.UseUnicode ? PdfFontEncoding.Unicode : PdfFontEncoding.WinAnsi);
            var fontName = "Arial";
            var document = new PdfDocument();
            XGraphics graphics = null;
            var y = 0.0;

            // Starts a new page when the next block does not fit on the current one.
            void Room(double height)
            {
                if (graphics == null || y + height > graphics.PageSize.Height - Margin)
                {
                    graphics?.Dispose();
                    var page = document.AddPage();
                    page.Size = PdfSharpCore.PageSize.A4;
                    graphics = XGraphics.FromPdfPage(page);
                    y = Margin;
                }
            }

            Room(0);

            foreach (var row in _rows)
            {
                if (row.Key == "font")
                {
                    fontName = row.Value;
                    continue;
                }

                if (row.Key == "picture")
                {
                    Room(200);
                    var size = StiImageDrawer.Draw(graphics, row.Value, new XRect(Margin, y, 250, 200), new XFont(fontName, 8, XFontStyle.Regular, options));
                    y += size.Height + 8;
                    continue;
                }

                var font = new XFont(fontName, row.Key == "heading" ? 16 : row.Key == "small" ? 7 : 10,
                    row.Key == "heading" ? XFontStyle.Bold : XFontStyle.Regular, options);
                var lineHeight = font.GetHeight() * 1.2;
                foreach (var textLine in Wrap(graphics, row.Value, font, graphics.PageSize.Width - 2 * Margin).ToList())
                {
                    Room(lineHeight);
                    graphics.DrawString(textLine, font, XBrushes.Black, Margin, y + font.GetHeight());
                    y += lineHeight;
                }

                y += lineHeight / 3;
            }

            graphics.Dispose();
            document.Save(stream, false);
        }

        public void Dispose()
        {
            _data.Dispose();
            _data = new DataSet();
            _rows = null;
        }

        /// <summary>
        /// The row once with its values, once per row of a nested table it names, or not at all
        /// when a value is empty.
        /// </summary>
        private IEnumerable<string> Fill(string text)
        {
            var nested = Placeholder.Matches(text).Cast<Match>()
                .Select(m => m.Groups[1].Value.Split('.'))
                .FirstOrDefault(p => p.Length == 3);
            var rows = nested == null
                ? new DataRow[] { null }
                : (Value(nested[0] + "." + nested[1], null) as DataTable)?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>();

            foreach (var row in rows)
            {
                var empty = false;
                var filled = Placeholder.Replace(text, m =>
                {
                    var value = Convert.ToString(Value(m.Groups[1].Value, row), CultureInfo.InvariantCulture);
                    empty |= string.IsNullOrEmpty(value);
                    return value;
                });

                if (!empty)
                {
                    yield return filled;
                }
            }
        }

        private object Value(string name, DataRow nestedRow)
        {
            var parts = name.Split('.');
            object value = null;

            if (parts.Length == 1)
            {
                _variables.TryGetValue(name, out value);
            }
            else if (parts.Length == 3)
            {
                value = nestedRow != null && nestedRow.Table.Columns.Contains(parts[2]) ? nestedRow[parts[2]] : null;
            }
            else
            {
                var table = _data.Tables[parts[0]];
                value = table != null && table.Rows.Count > 0 && table.Columns.Contains(parts[1]) ? table.Rows[0][parts[1]] : null;
            }

            return value;
        }

        /// <summary>
        /// Splits the text at its line breaks and wraps each line at word boundaries to the width.
        /// </summary>
        private static IEnumerable<string> Wrap(XGraphics graphics, string text, XFont font, double width)
        {
            foreach (var paragraph in text.Replace("\r", string.Empty).Split('\n'))
            {
                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    var longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && graphics.MeasureString(longer, font).Width > width)
                    {
                        yield return line;
                        longer = word;
                    }

                    line = longer;
                }

                yield return line;
            }
        }
    }
}
