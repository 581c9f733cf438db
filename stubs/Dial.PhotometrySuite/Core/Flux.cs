// Stand-in for the Dial.PhotometrySuite library's calculations on photometry data: the luminous
// flux integrated from the intensity table over the solid angle.
using System;
using Dial.PhotometrySuite.Core.Interface.Flux;

namespace Dial.PhotometrySuite.Core.Interface
{
    public interface ICalculations
    {
        IIntegratedFluxes IntegratedFluxes { get; }
    }
}

namespace Dial.PhotometrySuite.Core.Interface.Flux
{
    public interface IIntegratedFluxes
    {
        /// <summary>The luminaire flux in lm: downward plus upward.</summary>
        double Sum { get; }
    }
}

namespace Dial.PhotometrySuite.Core.Flux
{
    /// <summary>
    /// Integrates a light distribution: each intensity (cd/klm) stands for the cell between the
    /// midpoints to its neighbouring C-planes and gamma angles; the cell's solid angle is
    /// dC * (cos g1 - cos g2). Scaled by the distribution's flux / 1000 and its conversion factor.
    /// </summary>
    public sealed class IntegratedFluxes : IIntegratedFluxes
    {
        internal IntegratedFluxes(double downward, double upward)
        {
            Downward = downward;
            Upward = upward;
        }

        public double Sum => Downward + Upward;

        internal double Downward { get; }

        internal double Upward { get; }

        internal static IntegratedFluxes Of(LightDistribution distribution)
        {
            var perKlm = IntegratePerKlm(distribution.CAngles, distribution.GAngles, distribution.Intensities, out var downPerKlm);
            var scale = distribution.Flux / 1000.0 * distribution.ConversionFactor;
            return new IntegratedFluxes(downPerKlm * scale, (perKlm - downPerKlm) * scale);
        }

        /// <summary>Integral of the table over the sphere, in the table's own unit times sr.</summary>
        internal static double IntegratePerKlm(double[] cAngles, double[] gAngles, double[][] table, out double downward)
        {
            downward = 0;
            double total = 0;
            int mc = cAngles.Length, ng = gAngles.Length;
            for (int c = 0; c < mc; c++)
            {
                double dc;
                if (mc == 1)
                {
                    dc = 2 * Math.PI;
                }
                else
                {
                    double prev = cAngles[(c + mc - 1) % mc], next = cAngles[(c + 1) % mc];
                    double before = (cAngles[c] - prev + 360) % 360, after = (next - cAngles[c] + 360) % 360;
                    dc = (before + after) / 2 * Math.PI / 180;
                }

                for (int g = 0; g < ng; g++)
                {
                    double g1 = g == 0 ? gAngles[0] : (gAngles[g - 1] + gAngles[g]) / 2;
                    double g2 = g == ng - 1 ? gAngles[ng - 1] : (gAngles[g] + gAngles[g + 1]) / 2;
                    double value = table[c][g];
                    total += value * dc * (Cos(g1) - Cos(g2));
                    double d2 = Math.Min(g2, 90);
                    if (d2 > g1)
                    {
                        downward += value * dc * (Cos(g1) - Cos(d2));
                    }
                }
            }

            return total;
        }

        private static double Cos(double degrees) => Math.Cos(degrees * Math.PI / 180);
    }
}
