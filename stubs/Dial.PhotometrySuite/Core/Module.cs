// Stand-in for the Dial.PhotometrySuite library's core module: creation of photometry data, light
// distributions, light-emitting objects and lamp sets, and their in-memory form.
using System;
using System.Collections.Generic;
using System.Linq;
using Dial.PhotometrySuite.Core.Flux;
using Dial.PhotometrySuite.Core.Interface;
using Dial.PhotometrySuite.Core.Public;

namespace Dial.PhotometrySuite.Core
{
    public static class Module
    {
        public static IPhotometryData CreatePhotometryData(LorReturnMode lorReturnMode)
            => new PhotometryData(new LightEmittingObject(new LightDistribution(new double[0], new double[0], new double[0][], SymmetryType.None, 0, false)), lorReturnMode);

        public static IPhotometryData CreatePhotometryData(ILightEmittingObject leo, LorReturnMode lorReturnMode = LorReturnMode.LorAlways)
            => new PhotometryData((LightEmittingObject)leo, lorReturnMode);

        /// <summary>
        /// cAngles are all C-planes of the full circle; intensities (cd/klm) run plane by plane, one
        /// value per gamma angle, either for the planes the symmetry keeps (as in an LDT file) or
        /// for all planes.
        /// </summary>
        public static ILightDistribution CreateLightDistribution(
            string name,
            double[] cAngles,
            double[] gAngles,
            double[] intensities,
            SymmetryType symmetry,
            double flux,
            bool isAbsolute,
            double threshold)
        {
            int ng = gAngles.Length;
            if (ng == 0 || intensities.Length % ng != 0)
            {
                throw new ArgumentException("The number of intensities is not a multiple of the number of gamma angles.", nameof(intensities));
            }

            var rows = Enumerable.Range(0, intensities.Length / ng)
                .Select(i => intensities.Skip(i * ng).Take(ng).ToArray()).ToArray();
            var table = rows.Length == cAngles.Length
                ? rows
                : LightDistribution.Expand(cAngles, symmetry, LightDistribution.StoredPlanes(cAngles.Length, symmetry), rows);
            return new LightDistribution(cAngles, gAngles, table, symmetry, flux, isAbsolute);
        }

        public static ILightEmittingObject CreateLightEmittingObject(ILightDistribution lightDistribution)
            => new LightEmittingObject((LightDistribution)lightDistribution);

        public static IEquipmentMutable CreateEquipment(int numberOfLamps, string lampType, double totalFlux, string color, string colorIndex, double wattage)
            => new Equipment
            {
                NumberOfLamps = numberOfLamps,
                LampType = lampType,
                TotalFlux = totalFlux,
                Color = color,
                ColorIndex = colorIndex,
                Wattage = wattage,
            };
    }

    /// <summary>A luminous area: its sizes in mm and its light distribution.</summary>
    public interface ILightEmittingObject
    {
        double Length { get; set; }
        double Width { get; set; }
        double HeightC0 { get; set; }
        double HeightC90 { get; set; }
        double HeightC180 { get; set; }
        double HeightC270 { get; set; }
        ILightDistribution Photometry { get; }
    }

    public interface ILightDistribution
    {
        /// <summary>All C-planes of the full circle, in degrees.</summary>
        double[] CAngles { get; }
        double[] GAngles { get; }
        SymmetryType Symmetry { get; }

        /// <summary>Intensities in cd/klm, one row per C-plane of CAngles, one value per gamma angle.</summary>
        double[][] Intensities { get; }

        /// <summary>The lamp flux (lm) the intensities refer to; the luminaire flux when absolute.</summary>
        double Flux { get; }
        bool IsAbsolute { get; }
        double ConversionFactor { get; set; }

        /// <summary>True when the flux integrated from the table differs from the lamp flux by more than the tolerance (a fraction).</summary>
        bool DoesIdOmegaDifferFromLampFlux(double tolerance);

        /// <summary>For absolute photometry, scales the table so that its integrated flux equals the lamp flux, when they differ by more than the tolerance.</summary>
        void CorrectITableInCaseOfAbsPhotometry(double tolerance);
    }

    internal sealed class Equipment : IEquipmentMutable
    {
        public int NumberOfLamps { get; set; }
        public string LampType { get; set; } = string.Empty;
        public double TotalFlux { get; set; }
        public string Color { get; set; } = string.Empty;
        public string ColorIndex { get; set; } = string.Empty;
        public double Wattage { get; set; }
    }

    internal sealed class Metadata : IPhotometryMetadata
    {
        public string ReportNumber { get; set; } = string.Empty;
        public string Filename { get; set; } = string.Empty;
        public double Tilt { get; set; }
        public string DateUser { get; set; } = string.Empty;
    }

    internal sealed class LightEmittingObject : ILightEmittingObject
    {
        public LightEmittingObject(LightDistribution distribution) => Distribution = distribution;

        public double Length { get; set; }
        public double Width { get; set; }
        public double HeightC0 { get; set; }
        public double HeightC90 { get; set; }
        public double HeightC180 { get; set; }
        public double HeightC270 { get; set; }
        public ILightDistribution Photometry => Distribution;
        internal LightDistribution Distribution { get; }
    }

    internal sealed class LightDistribution : ILightDistribution
    {
        public LightDistribution(double[] cAngles, double[] gAngles, double[][] intensities, SymmetryType symmetry, double flux, bool isAbsolute)
        {
            CAngles = cAngles;
            GAngles = gAngles;
            Intensities = intensities;
            Symmetry = symmetry;
            Flux = flux;
            IsAbsolute = isAbsolute;
        }

        public double[] CAngles { get; }
        public double[] GAngles { get; }
        public SymmetryType Symmetry { get; }
        public double[][] Intensities { get; }
        public double Flux { get; internal set; }
        public bool IsAbsolute { get; }
        public double ConversionFactor { get; set; } = 1;

        public bool DoesIdOmegaDifferFromLampFlux(double tolerance)
        {
            var integrated = IntegratedFluxes.Of(this).Sum;
            return Math.Abs(integrated - Flux) > tolerance * Math.Abs(Flux);
        }

        public void CorrectITableInCaseOfAbsPhotometry(double tolerance)
        {
            if (!IsAbsolute || !DoesIdOmegaDifferFromLampFlux(tolerance))
            {
                return;
            }

            var integrated = IntegratedFluxes.Of(this).Sum;
            if (integrated <= 0)
            {
                return;
            }

            var factor = Flux / integrated;
            foreach (var row in Intensities)
            {
                for (int g = 0; g < row.Length; g++)
                {
                    row[g] *= factor;
                }
            }
        }

        /// <summary>
        /// Indices (into the full C-plane list) of the planes a file stores for a symmetry, in file
        /// order, as the EULUMDAT format gives them: Mc1..Mc2, counted from 1, wrapping past Mc.
        /// </summary>
        internal static int[] StoredPlanes(int mc, SymmetryType symmetry)
        {
            int mc1, mc2;
            switch (symmetry)
            {
                case SymmetryType.VerticalAxis: mc1 = 1; mc2 = 1; break;
                case SymmetryType.C0C180Plane: mc1 = 1; mc2 = mc / 2 + 1; break;
                case SymmetryType.C90C270Plane: mc1 = 3 * mc / 4 + 1; mc2 = mc1 + mc / 2; break;
                case SymmetryType.C0C180AndC90C270Planes: mc1 = 1; mc2 = mc / 4 + 1; break;
                default: mc1 = 1; mc2 = mc; break;
            }

            if (mc == 0)
            {
                return new int[0];
            }

            return Enumerable.Range(mc1, mc2 - mc1 + 1).Select(i => (i - 1) % mc).ToArray();
        }

        /// <summary>Builds the full table from the stored planes by mirroring as the symmetry says.</summary>
        internal static double[][] Expand(double[] cAngles, SymmetryType symmetry, int[] stored, double[][] rows)
        {
            if (rows.Length != stored.Length)
            {
                throw new ArgumentException($"{rows.Length} C-planes of intensities given where the symmetry keeps {stored.Length}.");
            }

            var table = new double[cAngles.Length][];
            for (int i = 0; i < stored.Length; i++)
            {
                table[stored[i]] = rows[i];
            }

            for (int c = 0; c < cAngles.Length; c++)
            {
                if (table[c] != null)
                {
                    continue;
                }

                table[c] = (double[])rows[Nearest(stored.Select(s => cAngles[s]).ToArray(), cAngles[c], symmetry)].Clone();
            }

            return table;
        }

        /// <summary>The index of the angle nearest to c or to its mirror image under the symmetry.</summary>
        internal static int Nearest(double[] angles, double c, SymmetryType symmetry)
        {
            var mirror = Mirror(c, symmetry);
            return Enumerable.Range(0, angles.Length)
                .OrderBy(i => Math.Min(AngleDistance(angles[i], c), AngleDistance(angles[i], mirror))).First();
        }

        private static double Mirror(double c, SymmetryType symmetry)
        {
            switch (symmetry)
            {
                case SymmetryType.VerticalAxis: return 0;
                case SymmetryType.C0C180Plane: return 360 - c;
                case SymmetryType.C90C270Plane: return (540 - c) % 360;
                case SymmetryType.C0C180AndC90C270Planes:
                    var m = c > 180 ? 360 - c : c;
                    return m > 90 ? 180 - m : m;
                default: return c;
            }
        }

        private static double AngleDistance(double a, double b)
        {
            var d = Math.Abs(a - b) % 360;
            return Math.Min(d, 360 - d);
        }
    }

    internal sealed class PhotometryData : IPhotometryData, IPhotometryDataChangeModel, ICalculations
    {
        public PhotometryData(LightEmittingObject leo, LorReturnMode lorReturnMode)
        {
            Leos.Add(leo);
        }

        public IPhotometryDataChangeModel ChangeModel => this;
        public ILightDistribution ChangeLightDistribution => Distribution;
        public bool IsAbsolutePhotometry => Distribution.IsAbsolute;
        public ICalculations Calculations => this;
        public Interface.Flux.IIntegratedFluxes IntegratedFluxes => Flux.IntegratedFluxes.Of(Distribution);

        public string Manufacturer { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string ProductNumber { get; set; } = string.Empty;
        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public LdtGeometry Geometry { get; set; }
        public double[] DirectRatios { get; set; } = new double[10];
        public IPhotometryMetadata Metadata { get; } = new Metadata();
        public IList<ILightEmittingObject> Leos { get; } = new List<ILightEmittingObject>();
        public IList<IEquipmentMutable> Equipments { get; set; } = new List<IEquipmentMutable>();

        internal LightEmittingObject Leo => (LightEmittingObject)Leos[0];
        internal LightDistribution Distribution => Leo.Distribution;

        /// <summary>EULUMDAT type indicator (1 point source, 2 linear, 3 other point source); 0 when not read from a file.</summary>
        internal int TypeIndicator { get; set; }

        /// <summary>The light output ratio a file states, in %; NaN when none is given.</summary>
        internal double StatedLor { get; set; } = double.NaN;

        /// <summary>IES keyword lines other than those mapped to the header, in file order.</summary>
        internal List<KeyValuePair<string, string>> Keywords { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>The lamp sets to write: the equipments, else one set from the distribution's flux.</summary>
        internal IList<IEquipmentMutable> LampSets => Equipments != null && Equipments.Count > 0
            ? Equipments
            : new IEquipmentMutable[] { new Equipment { NumberOfLamps = 1, TotalFlux = Distribution.Flux } };
    }
}
