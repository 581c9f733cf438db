// Stand-in for the Dial.PhotometrySuite library's EULUMDAT (LDT) reader and writer, written from
// the published EULUMDAT line layout: header lines 1-25, the lamp sets (26a-f), ten direct ratios,
// the C and gamma angles and the intensities (cd/klm) of the planes the symmetry indicator keeps.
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
    public static class LdtFile
    {
        internal static PhotometryData Read(string text, LorReturnMode lorReturnMode)
        {
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int at = 0;
            string Line()
            {
                if (at >= lines.Length)
                {
                    throw new ParserException($"EULUMDAT file ends at line {at}.");
                }

                return lines[at++].Trim();
            }

            var company = Line();
            int ityp = Numbers.Int(Line(), "type indicator");
            int isym = Numbers.Int(Line(), "symmetry indicator");
            if (isym < 0 || isym > 4)
            {
                throw new ParserException($"Symmetry indicator {isym} is not 0 to 4.");
            }

            int mc = Numbers.Int(Line(), "number of C-planes");
            Numbers.Double(Line(), "distance between C-planes");
            int ng = Numbers.Int(Line(), "number of intensities per C-plane");
            Numbers.Double(Line(), "distance between intensities");
            if (mc < 1 || ng < 1)
            {
                throw new ParserException("The numbers of C-planes and intensities must be positive.");
            }

            var reportNumber = Line();
            var name = Line();
            var number = Line();
            var fileName = Line();
            var dateUser = Line();
            var sizes = Enumerable.Range(0, 9).Select(i => Numbers.Double(Line(), "luminaire size")).ToArray();
            Numbers.Double(Line(), "downward flux fraction");
            var lor = Numbers.Double(Line(), "light output ratio");
            var conversionFactor = Numbers.Double(Line(), "conversion factor");
            var tilt = Numbers.Double(Line(), "tilt");
            int sets = Numbers.Int(Line(), "number of lamp sets");
            if (sets < 1)
            {
                throw new ParserException("An EULUMDAT file needs at least one lamp set.");
            }

            var counts = Enumerable.Range(0, sets).Select(i => Numbers.Int(Line(), "number of lamps")).ToArray();
            var types = Enumerable.Range(0, sets).Select(i => Line()).ToArray();
            var fluxes = Enumerable.Range(0, sets).Select(i => Numbers.Double(Line(), "lamp flux")).ToArray();
            var colors = Enumerable.Range(0, sets).Select(i => Line()).ToArray();
            var colorIndices = Enumerable.Range(0, sets).Select(i => Line()).ToArray();
            var wattages = Enumerable.Range(0, sets).Select(i => Numbers.Double(Line(), "wattage")).ToArray();

            // From the direct ratios on, the values are numbers, one a line.
            var values = new Queue<string>(lines.Skip(at).SelectMany(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)));
            double Next(string what)
            {
                if (values.Count == 0)
                {
                    throw new ParserException($"EULUMDAT file ends before its {what}.");
                }

                return Numbers.Double(values.Dequeue(), what);
            }

            var directRatios = Enumerable.Range(0, 10).Select(i => Next("direct ratios")).ToArray();
            var cAngles = Enumerable.Range(0, mc).Select(i => Next("C-angles")).ToArray();
            var gAngles = Enumerable.Range(0, ng).Select(i => Next("gamma angles")).ToArray();
            var symmetry = (SymmetryType)isym;
            var stored = LightDistribution.StoredPlanes(mc, symmetry);
            var rows = stored.Select(s => Enumerable.Range(0, ng).Select(g => Next("intensities")).ToArray()).ToArray();

            var distribution = new LightDistribution(cAngles, gAngles, LightDistribution.Expand(cAngles, symmetry, stored, rows), symmetry, fluxes[0], counts[0] < 0)
            {
                ConversionFactor = conversionFactor,
            };
            var data = new PhotometryData(new LightEmittingObject(distribution), lorReturnMode)
            {
                Manufacturer = company,
                ProductName = name,
                ProductNumber = number,
                TypeIndicator = ityp,
                StatedLor = lor,
                Length = sizes[0],
                Width = sizes[1],
                Height = sizes[2],
                Geometry = sizes[1] == 0 ? LdtGeometry.CylindricalSymCAxis : LdtGeometry.Cuboid,
                DirectRatios = directRatios,
            };
            data.Leo.Length = sizes[3];
            data.Leo.Width = sizes[4];
            data.Leo.HeightC0 = sizes[5];
            data.Leo.HeightC90 = sizes[6];
            data.Leo.HeightC180 = sizes[7];
            data.Leo.HeightC270 = sizes[8];
            data.Metadata.ReportNumber = reportNumber;
            data.Metadata.Filename = fileName;
            data.Metadata.Tilt = tilt;
            data.Metadata.DateUser = dateUser;
            data.Equipments = Enumerable.Range(0, sets).Select(i => (IEquipmentMutable)new Equipment
            {
                NumberOfLamps = Math.Abs(counts[i]),
                LampType = types[i],
                TotalFlux = fluxes[i],
                Color = colors[i],
                ColorIndex = colorIndices[i],
                Wattage = wattages[i],
            }).ToList();
            return data;
        }

        /// <summary>
        /// Writes the data as an EULUMDAT file. Downward flux fraction and light output ratio are
        /// computed from the intensities; absolute photometry is marked by negative lamp counts.
        /// </summary>
        internal static string Write(PhotometryData data)
        {
            var d = data.Distribution;
            var leo = data.Leo;
            var sets = data.LampSets;
            var fluxes = IntegratedFluxes.Of(d);
            double lampFlux = d.Flux * d.ConversionFactor;
            var sb = new StringBuilder();
            void Line(object value) => sb.Append(value is double x ? Numbers.Format(x) : value?.ToString() ?? string.Empty).Append("\r\n");

            Line(data.Manufacturer);
            Line(data.TypeIndicator != 0 ? data.TypeIndicator : d.Symmetry == SymmetryType.VerticalAxis ? 1 : 3);
            Line((int)d.Symmetry);
            Line(d.CAngles.Length);
            Line(Step(d.CAngles));
            Line(d.GAngles.Length);
            Line(Step(d.GAngles));
            Line(data.Metadata.ReportNumber);
            Line(data.ProductName);
            Line(data.ProductNumber);
            Line(data.Metadata.Filename);
            Line(data.Metadata.DateUser);
            Line(data.Length);
            Line(data.Geometry == LdtGeometry.CylindricalSymCAxis ? 0.0 : data.Width);
            Line(data.Height);
            Line(leo.Length);
            Line(leo.Width);
            Line(leo.HeightC0);
            Line(leo.HeightC90);
            Line(leo.HeightC180);
            Line(leo.HeightC270);
            Line(fluxes.Sum > 0 ? Math.Round(fluxes.Downward / fluxes.Sum * 100, 2) : 0.0);
            Line(lampFlux > 0 ? Math.Round(fluxes.Sum / lampFlux * 100, 2) : 0.0);
            Line(d.ConversionFactor);
            Line(data.Metadata.Tilt);
            Line(sets.Count);
            foreach (var set in sets) Line(d.IsAbsolute ? -Math.Abs(set.NumberOfLamps) : set.NumberOfLamps);
            foreach (var set in sets) Line(set.LampType);
            foreach (var set in sets) Line(set.TotalFlux);
            foreach (var set in sets) Line(set.Color);
            foreach (var set in sets) Line(set.ColorIndex);
            foreach (var set in sets) Line(set.Wattage);
            foreach (var ratio in (data.DirectRatios ?? new double[0]).Concat(Enumerable.Repeat(0.0, 10)).Take(10)) Line(ratio);
            foreach (var c in d.CAngles) Line(c);
            foreach (var g in d.GAngles) Line(g);
            foreach (var c in LightDistribution.StoredPlanes(d.CAngles.Length, d.Symmetry))
            {
                foreach (var value in d.Intensities[c]) Line(value);
            }

            return sb.ToString();
        }

        /// <summary>The distance between equally spaced angles; 0 when they are not equally spaced.</summary>
        private static double Step(double[] angles)
        {
            if (angles.Length < 2)
            {
                return 0.0;
            }

            var step = angles[1] - angles[0];
            return angles.Skip(1).Select((a, i) => a - angles[i]).All(s => Math.Abs(s - step) < 1e-6) ? step : 0.0;
        }
    }

    /// <summary>Numbers in photometry files: invariant culture, a decimal comma taken as a point.</summary>
    internal static class Numbers
    {
        internal static double Double(string text, string what)
        {
            if (double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                return value;
            }

            throw new ParserException($"'{text}' is not a number ({what}).");
        }

        internal static int Int(string text, string what)
        {
            var value = Double(text, what);
            if (value != Math.Floor(value) || Math.Abs(value) > int.MaxValue)
            {
                throw new ParserException($"'{text}' is not a whole number ({what}).");
            }

            return (int)value;
        }

        internal static string Format(double value) => Math.Round(value, 4).ToString("0.####", CultureInfo.InvariantCulture);
    }
}
