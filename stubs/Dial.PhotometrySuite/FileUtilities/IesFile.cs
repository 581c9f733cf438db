// Stand-in for the Dial.PhotometrySuite library's IES reader and writer, written from the published
// IESNA LM-63-2002 layout: a header line, [KEYWORD] lines, TILT=, then the numbers (lamps, lumens
// per lamp, candela multiplier, vertical and horizontal angle counts, photometric type, units,
// width, length, height; ballast factor, future use, input watts; the angles; the candela values).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Dial.PhotometrySuite.Core;
using Dial.PhotometrySuite.Core.Flux;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Import;

namespace Dial.PhotometrySuite.FileUtilities
{
    public static class IesFile
    {
        private const string Manufacturer = "MANUFAC", Luminaire = "LUMINAIRE", LuminaireNumber = "LUMCAT", Test = "TEST", Lamp = "LAMP";

        internal static PhotometryData Read(string text, LorReturnMode lorReturnMode)
        {
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int tiltLine = Array.FindIndex(lines, l => l.TrimStart().StartsWith("TILT=", StringComparison.OrdinalIgnoreCase));
            if (tiltLine < 0)
            {
                throw new ParserException("IES file without a TILT= line.");
            }

            var keywords = new List<KeyValuePair<string, string>>();
            foreach (var line in lines.Take(tiltLine).Select(l => l.Trim()))
            {
                if (line.StartsWith("[", StringComparison.Ordinal) && line.IndexOf(']') > 0)
                {
                    int end = line.IndexOf(']');
                    var key = line.Substring(1, end - 1).Trim().ToUpperInvariant();
                    var value = line.Substring(end + 1).Trim();
                    if (key == "MORE" && keywords.Count > 0)
                    {
                        var previous = keywords[keywords.Count - 1];
                        keywords[keywords.Count - 1] = new KeyValuePair<string, string>(previous.Key, previous.Value + " " + value);
                    }
                    else
                    {
                        keywords.Add(new KeyValuePair<string, string>(key, value));
                    }
                }
            }

            var values = new Queue<string>(lines.Skip(tiltLine + 1).SelectMany(l => l.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries)));
            double Next(string what)
            {
                if (values.Count == 0)
                {
                    throw new ParserException($"IES file ends before its {what}.");
                }

                return Numbers.Double(values.Dequeue(), what);
            }

            var tilt = lines[tiltLine].Trim().Substring(5).Trim().ToUpperInvariant();
            if (tilt == "INCLUDE")
            {
                Next("lamp-to-luminaire geometry");
                int pairs = (int)Next("number of tilt angles");
                for (int i = 0; i < 2 * pairs; i++) Next("tilt angles and factors");
            }
            else if (tilt != "NONE")
            {
                throw new ParserException($"TILT={tilt}: only TILT=NONE and TILT=INCLUDE are read.");
            }

            int lamps = (int)Next("number of lamps");
            double lumensPerLamp = Next("lumens per lamp");
            double multiplier = Next("candela multiplier");
            int nv = (int)Next("number of vertical angles");
            int nh = (int)Next("number of horizontal angles");
            int photometricType = (int)Next("photometric type");
            int units = (int)Next("units type");
            double toMm = units == 1 ? 304.8 : 1000;
            double width = Next("width") * toMm, length = Next("length") * toMm, height = Next("height") * toMm;
            double ballastFactor = Next("ballast factor");
            Next("future use");
            double watts = Next("input watts");
            if (photometricType != 1)
            {
                throw new ParserException($"Photometric type {photometricType}: only type C is read.");
            }

            if (nv < 1 || nh < 1)
            {
                throw new ParserException("The numbers of vertical and horizontal angles must be positive.");
            }

            var gAngles = Enumerable.Range(0, nv).Select(i => Next("vertical angles")).ToArray();
            var hAngles = Enumerable.Range(0, nh).Select(i => Next("horizontal angles")).ToArray();
            var candela = hAngles.Select(h => gAngles.Select(g => Next("candela values") * multiplier * ballastFactor).ToArray()).ToArray();

            // The horizontal angles say the symmetry; a full circle's plane at 360 repeats the one at 0.
            double first = hAngles[0], last = hAngles[nh - 1];
            SymmetryType symmetry;
            if (nh == 1) symmetry = SymmetryType.VerticalAxis;
            else if (first == 0 && last == 90) symmetry = SymmetryType.C0C180AndC90C270Planes;
            else if (first == 0 && last == 180) symmetry = SymmetryType.C0C180Plane;
            else if (first == 90 && last == 270) symmetry = SymmetryType.C90C270Plane;
            else symmetry = SymmetryType.None;
            if (symmetry == SymmetryType.None && last >= 360)
            {
                hAngles = hAngles.Take(nh - 1).ToArray();
                candela = candela.Take(nh - 1).ToArray();
            }

            var cAngles = FullCircle(hAngles, symmetry);
            var stored = LightDistribution.StoredPlanes(cAngles.Length, symmetry);
            var rows = stored.Select(s => candela[LightDistribution.Nearest(hAngles, cAngles[s], symmetry)]).ToArray();
            var table = LightDistribution.Expand(cAngles, symmetry, stored, rows);

            bool absolute = lumensPerLamp < 0;
            double flux = absolute
                ? IntegratedFluxes.IntegratePerKlm(cAngles, gAngles, table, out _)
                : lamps * lumensPerLamp;
            foreach (var row in table)
            {
                for (int g = 0; g < row.Length; g++)
                {
                    row[g] = flux > 0 ? row[g] * 1000 / flux : 0;
                }
            }

            string Keyword(string key)
            {
                var found = keywords.FirstOrDefault(k => k.Key == key).Value ?? string.Empty;
                keywords.RemoveAll(k => k.Key == key);
                return found;
            }

            bool circular = width < 0 && length < 0;
            var data = new PhotometryData(new LightEmittingObject(new LightDistribution(cAngles, gAngles, table, symmetry, flux, absolute)), lorReturnMode)
            {
                Manufacturer = Keyword(Manufacturer),
                ProductName = Keyword(Luminaire),
                ProductNumber = Keyword(LuminaireNumber),
                Length = Math.Abs(length),
                Width = circular ? 0 : Math.Abs(width),
                Height = Math.Abs(height),
                Geometry = circular ? LdtGeometry.CylindricalSymCAxis : LdtGeometry.Cuboid,
            };
            data.Leo.Length = data.Length;
            data.Leo.Width = data.Width;
            data.Leo.HeightC0 = data.Leo.HeightC90 = data.Leo.HeightC180 = data.Leo.HeightC270 = data.Height;
            data.Metadata.ReportNumber = Keyword(Test);
            data.Equipments = new List<IEquipmentMutable>
            {
                new Equipment { NumberOfLamps = lamps, LampType = Keyword(Lamp), TotalFlux = flux, Wattage = watts },
            };
            data.Keywords.AddRange(keywords);
            return data;
        }

        /// <summary>
        /// Writes the data as an LM-63-2002 file with TILT=NONE, dimensions in metres. The candela
        /// values are the intensities times the lamp flux / 1000 (ballast factor and multiplier 1),
        /// the lamp flux being the first lamp set's; absolute photometry has -1 lumens per lamp and
        /// keeps its own flux.
        /// </summary>
        internal static string Write(PhotometryData data)
        {
            var d = data.Distribution;
            var leo = data.Leo;
            var set = data.LampSets[0];
            var sb = new StringBuilder();
            void Line(string value) => sb.Append(value).Append("\r\n");
            void Keyword(string key, string value)
            {
                if (!string.IsNullOrEmpty(value)) Line($"[{key}] {value}");
            }

            Line("IESNA:LM-63-2002");
            Keyword(Test, data.Metadata.ReportNumber);
            Keyword(Manufacturer, data.Manufacturer);
            Keyword(LuminaireNumber, data.ProductNumber);
            Keyword(Luminaire, data.ProductName);
            Keyword(Lamp, set.LampType);
            foreach (var keyword in data.Keywords) Keyword(keyword.Key, keyword.Value);
            Line("TILT=NONE");

            // Each kept plane is written at its angle; for the C90-C270 symmetry at its mirror image
            // in 90..270, the range IES uses there; a full circle repeats the plane at 0 at 360.
            var planes = LightDistribution.StoredPlanes(d.CAngles.Length, d.Symmetry)
                .Select(c => new KeyValuePair<double, int>(
                    d.Symmetry == SymmetryType.C90C270Plane ? (540 - d.CAngles[c]) % 360 : d.Symmetry == SymmetryType.VerticalAxis ? 0 : d.CAngles[c], c))
                .OrderBy(p => p.Key).ToList();
            if (d.Symmetry == SymmetryType.None)
            {
                planes.Add(new KeyValuePair<double, int>(360, planes[0].Value));
            }

            bool circular = data.Geometry == LdtGeometry.CylindricalSymCAxis || leo.Width == 0;
            double lamps = Math.Max(1, Math.Abs(set.NumberOfLamps));
            double lampFlux = (d.IsAbsolute ? d.Flux : set.TotalFlux) * d.ConversionFactor;
            Line(string.Join(" ",
                Numbers.Format(lamps),
                d.IsAbsolute ? "-1" : Numbers.Format(lampFlux / lamps),
                "1",
                d.GAngles.Length.ToString(CultureInfo.InvariantCulture),
                planes.Count.ToString(CultureInfo.InvariantCulture),
                "1",
                "2",
                Numbers.Format((circular ? -leo.Length : leo.Width) / 1000),
                Numbers.Format((circular ? -leo.Length : leo.Length) / 1000),
                Numbers.Format(leo.HeightC0 / 1000)));
            Line("1 1 " + Numbers.Format(set.Wattage));
            Line(string.Join(" ", d.GAngles.Select(Numbers.Format)));
            Line(string.Join(" ", planes.Select(p => Numbers.Format(p.Key))));
            foreach (var plane in planes)
            {
                Line(string.Join(" ", d.Intensities[plane.Value].Select(v => Numbers.Format(v * lampFlux / 1000))));
            }

            return sb.ToString();
        }

        /// <summary>All C-planes of the circle that the given horizontal angles and their mirror images cover.</summary>
        private static double[] FullCircle(double[] hAngles, SymmetryType symmetry)
        {
            IEnumerable<double> all;
            switch (symmetry)
            {
                case SymmetryType.VerticalAxis: return new[] { 0.0 };
                case SymmetryType.C0C180Plane: all = hAngles.Concat(hAngles.Select(h => 360 - h)); break;
                case SymmetryType.C90C270Plane: all = hAngles.Concat(hAngles.Select(h => 180 - h)); break;
                case SymmetryType.C0C180AndC90C270Planes: all = hAngles.SelectMany(h => new[] { h, 180 - h, 180 + h, 360 - h }); break;
                default: all = hAngles; break;
            }

            var sorted = all.Select(a => ((a % 360) + 360) % 360).OrderBy(a => a).ToList();
            return sorted.Where((a, i) => i == 0 || Math.Abs(a - sorted[i - 1]) > 1e-6).ToArray();
        }
    }
}
