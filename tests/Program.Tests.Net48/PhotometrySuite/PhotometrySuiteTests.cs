using System;
using System.IO;
using System.Linq;
using System.Text;
using Dial.PhotometrySuite.Charts.DataInterface;
using Dial.PhotometrySuite.Charts.Module;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Gfx.Factory;
using Dial.PhotometrySuite.Import;
using Dial.PhotometrySuite.Import.Public;
using Xunit;
using ExportModule = Dial.PhotometrySuite.Export.Module;
using ImportModule = Dial.PhotometrySuite.Import.Module;

namespace Program.Tests.Net48.PhotometrySuite
{
    public class PhotometrySuiteTests
    {
        /// <summary>An EULUMDAT file: header, one lamp set, ten direct ratios, angles, intensities.</summary>
        private static string Ldt(int isym, double[] c, double[] g, double[] intensities, int lamps = 1)
        {
            var lines = new object[]
            {
                "Example Lighting", 3, isym, c.Length, c.Length > 1 ? c[1] - c[0] : 0, g.Length, g[1] - g[0],
                "REP-1", "Downlight 1", "DL-001", "dl1.ldt", "2024-01-01 tester",
                100, 0, 50, 80, 0, 0, 0, 0, 0, 100, 80, 1, 0,
                1, lamps, "LED", 1000, "3000K", "80", 12.5,
            }.Concat(Enumerable.Repeat((object)0.5, 10)).Concat(c.Cast<object>()).Concat(g.Cast<object>()).Concat(intensities.Cast<object>());
            return string.Join("\r\n", lines.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))) + "\r\n";
        }

        private static IPhotometryData Parse(string text) => Parse(Encoding.UTF8.GetBytes(text));

        private static IPhotometryData Parse(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ImportModule.CreatePhotometryParser(LorReturnMode.LumMode).Parse(stream, false, 0.05);
            }
        }

        private static void AssertSame(IPhotometryData expected, IPhotometryData actual)
        {
            Assert.Equal(expected.ChangeModel.Manufacturer, actual.ChangeModel.Manufacturer);
            Assert.Equal(expected.ChangeModel.ProductName, actual.ChangeModel.ProductName);
            Assert.Equal(expected.ChangeModel.ProductNumber, actual.ChangeModel.ProductNumber);
            Assert.Equal(expected.ChangeModel.Metadata.ReportNumber, actual.ChangeModel.Metadata.ReportNumber);
            Assert.Equal(expected.ChangeModel.Leos[0].Length, actual.ChangeModel.Leos[0].Length, 3);
            Assert.Equal(expected.ChangeModel.Leos[0].Width, actual.ChangeModel.Leos[0].Width, 3);
            Assert.Equal(expected.ChangeModel.Equipments[0].TotalFlux, actual.ChangeModel.Equipments[0].TotalFlux, 3);
            Assert.Equal(expected.ChangeLightDistribution.Symmetry, actual.ChangeLightDistribution.Symmetry);
            Assert.Equal(expected.ChangeLightDistribution.CAngles, actual.ChangeLightDistribution.CAngles);
            Assert.Equal(expected.ChangeLightDistribution.GAngles, actual.ChangeLightDistribution.GAngles);
            Assert.Equal(expected.ChangeLightDistribution.Intensities, actual.ChangeLightDistribution.Intensities);
        }

        [Fact]
        public void AnLdtFileIsReadAndWrittenBackEqual()
        {
            var data = Parse(Ldt(2, new double[] { 0, 90, 180, 270 }, new double[] { 0, 45, 90 }, new double[] { 300, 200, 10, 310, 190, 5, 320, 180, 0 }));

            Assert.Equal("Example Lighting", data.ChangeModel.Manufacturer);
            Assert.Equal("Downlight 1", data.ChangeModel.ProductName);
            Assert.Equal(LdtGeometry.CylindricalSymCAxis, data.ChangeModel.Geometry);
            Assert.Equal(80, data.ChangeModel.Leos[0].Length);
            Assert.Equal(1000, data.ChangeModel.Equipments[0].TotalFlux);
            Assert.Equal(12.5, data.ChangeModel.Equipments[0].Wattage);
            Assert.Equal(SymmetryType.C0C180Plane, data.ChangeLightDistribution.Symmetry);
            Assert.Equal(new double[] { 310, 190, 5 }, data.ChangeLightDistribution.Intensities[3]);  // C270 mirrors C90

            data.ChangeModel.ProductName = "Downlight 1 changed";
            var again = Parse(ExportModule.CreateLdtExport().ExportAsByteArray(data, Encoding.UTF8));

            AssertSame(data, again);
            Assert.Equal(data.Calculations.IntegratedFluxes.Sum, again.Calculations.IntegratedFluxes.Sum, 6);
        }

        [Fact]
        public void AnIesFileIsReadAndWrittenBackEqual()
        {
            var ies = string.Join("\r\n",
                "IESNA:LM-63-2002", "[TEST] T-42", "[MANUFAC] Example Lighting", "[LUMCAT] SP-2", "[LUMINAIRE] Spot 2", "[LAMP] LED module",
                "TILT=NONE", "1 2000 1 3 3 1 2 0.1 0.2 0.05", "1 1 20", "0 45 90", "0 45 90", "400 300 0", "420 280 0", "440 260 0", "");

            var data = Parse(ies);

            Assert.Equal("Spot 2", data.ChangeModel.ProductName);
            Assert.Equal("SP-2", data.ChangeModel.ProductNumber);
            Assert.Equal(200, data.ChangeModel.Leos[0].Length, 6);
            Assert.Equal(2000, data.ChangeModel.Equipments[0].TotalFlux);
            Assert.Equal(SymmetryType.C0C180AndC90C270Planes, data.ChangeLightDistribution.Symmetry);
            Assert.Equal(8, data.ChangeLightDistribution.CAngles.Length);
            Assert.Equal(new double[] { 210, 140, 0 }, data.ChangeLightDistribution.Intensities[3]);  // C135 mirrors C45, in cd/klm

            AssertSame(data, Parse(ExportModule.CreateIesExport().ExportAsByteArray(data, Encoding.UTF8)));
            AssertSame(data, Parse(ExportModule.CreateLdtExport().ExportAsByteArray(data, Encoding.UTF8)));
        }

        [Fact]
        public void BrokenOrDarkFilesRaiseTheParserException()
        {
            Assert.Throws<ParserException>(() => Parse("not a photometry file\r\nhello\r\n"));
            Assert.Throws<ParserException>(() => Parse(Ldt(1, new double[] { 0 }, new double[] { 0, 90 }, new double[] { 300 })));

            var dark = Encoding.UTF8.GetBytes(Ldt(1, new double[] { 0 }, new double[] { 0, 90, 180 }, new double[] { 0, 0, 0 }));
            var e = Assert.Throws<ParserException>(() => Parse(dark));
            Assert.IsType<LuminaireFluxIsZeroException>(e.InnerException);
            var parser = ImportModule.CreatePhotometryParser();
            parser.AllowLuminousFluxZero(true);
            Assert.Equal(0, parser.Parse(new MemoryStream(dark), false, 0.05).Calculations.IntegratedFluxes.Sum);
        }

        [Fact]
        public void TheFileTypeIsDetectedByExtensionAndContent()
        {
            var detector = ImportModule.CreateFileTypeDetector();
            var ldt = new MemoryStream(Encoding.UTF8.GetBytes(Ldt(1, new double[] { 0 }, new double[] { 0, 90, 180 }, new double[] { 1, 1, 1 })));

            Assert.Equal(PhotometryFileType.Ies, detector.GetPhotometryTypeByExtension("a.IES"));
            Assert.Equal(PhotometryFileType.Eulumdat, detector.GetPhotometryTypeByContent(ldt));
            Assert.Equal(0, ldt.Position);
            Assert.Equal(PhotometryFileType.None, detector.GetPhotometryTypeByContent(new MemoryStream(Encoding.UTF8.GetBytes("hello"))));
        }

        [Fact]
        public void AbsolutePhotometryIsScaledToItsLampFlux()
        {
            // 40 cd/klm everywhere integrates to 4 pi * 40 = 503 lm per 1000 lm, not the stated 1000 lm.
            var data = Parse(Ldt(1, new double[] { 0 }, new double[] { 0, 90, 180 }, new double[] { 40, 40, 40 }, lamps: -1));

            Assert.True(data.IsAbsolutePhotometry);
            Assert.True(data.ChangeLightDistribution.DoesIdOmegaDifferFromLampFlux(0.005));
            data.ChangeLightDistribution.CorrectITableInCaseOfAbsPhotometry(0.005);
            Assert.False(data.ChangeLightDistribution.DoesIdOmegaDifferFromLampFlux(0.005));
            Assert.Equal(1000 / (4 * Math.PI), data.ChangeLightDistribution.Intensities[0][1], 6);
        }

        [Fact]
        public void ThePolarChartIsDrawnAsSvgAndPng()
        {
            var data = Parse(Ldt(2, new double[] { 0, 90, 180, 270 }, new double[] { 0, 45, 90 }, new double[] { 300, 200, 10, 310, 190, 5, 320, 180, 0 }));
            var settings = ChartSettings.CreateForPolarLdc();
            settings.Dimensions = new CanvasSize(120, 120);
            var chart = Charts.CreatePolarLdcChart(data, settings);

            var svg = chart.Create(GfxFormat.FormatWrappedSvg).WrappedBitmap;
            var png = new GfxFactory(GfxFormat.Png).SaveToByteArray(chart.Create(GfxFormat.Png));

            Assert.StartsWith("<svg", svg);
            Assert.Equal(2, svg.Split(new[] { "<polyline" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
        }
    }
}
