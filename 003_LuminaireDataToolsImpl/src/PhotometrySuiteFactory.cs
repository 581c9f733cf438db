namespace LuminaireDataTools.Impl
{
    using System.Text;
    using System.Threading;
    using Abstracts;
    using Dial.PhotometrySuite.Analytics.Public;
    using Dial.PhotometrySuite.Charts;
    using Dial.PhotometrySuite.Charts.DataInterface;
    using Dial.PhotometrySuite.Charts.Public;
    using Dial.PhotometrySuite.Core;
    using Dial.PhotometrySuite.Core.Public;
    using Dial.PhotometrySuite.ErrorHandling.Public;
    using Dial.PhotometrySuite.Export;
    using Dial.PhotometrySuite.Import;
    using Dial.PhotometrySuite.Import.Public;
    using Extensions;
    using UnifiedLuminaireDataTools.Abstract.LampData;
    using UnifiedLuminaireDataTools.Abstract.Photometry;

    /// <summary>
    /// Factory class for creating instances necessary for working with photometry.
    /// </summary>
    public sealed class PhotometrySuiteFactory : IPhotometrySuiteFactory
    {
        /// <summary>
        /// Serialises the first creation of the shared factory, so concurrent first callers all
        /// receive the same instance.
        /// </summary>
        private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
        private static IPhotometrySuiteFactory? instance;

        /// <summary>
        /// Lazily created shared factory. The factory holds no state, so one instance can serve all
        /// callers.
        /// </summary>
        public static IPhotometrySuiteFactory DefaultInstance
        {
            get
            {
                // Fast path: once the instance exists, reads skip the lock entirely.
                if (instance is not null)
                {
                    return instance;
                }

                try
                {
                    DefaultInstanceLock.Wait();

                    // Checked again under the lock because another thread may have created the
                    // instance while this one waited. Without it, two factories could be created
                    // and callers would hold different objects.
                    return instance ?? (instance = new PhotometrySuiteFactory());
                }
                finally
                {
                    DefaultInstanceLock.Release();
                }
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="IPhotometryParser"/>.
        /// </summary>
        /// <param name="lorReturnMode">Defines behavior when returning lor file content.</param>
        /// <returns>Returns an instance of <see cref="IPhotometryParser"/>.</returns>
        public IPhotometryParser CreatePhotometryParser(LorReturnMode lorReturnMode)
        {
            IPhotometryParser photometryParser = Dial.PhotometrySuite.Import.Module.CreatePhotometryParser(lorReturnMode);
            // Every parser from this factory has a luminous flux of zero allowed. A caller needing
            // the other setting has to change it on the returned parser.
            photometryParser.AllowLuminousFluxZero(true);

            return photometryParser;
        }

        /// <summary>
        /// Creates an instance of <see cref="ILiTGMethod"/>.
        /// </summary>
        /// <returns>Returns an instance of <see cref="ILiTGMethod"/>.</returns>
        public ILiTGMethod CreateLiTGCalculator()
            => Dial.PhotometrySuite.Analytics.Module.CreateLiTGCalculator();

        /// <summary>
        /// Creates an instance of <see cref="IPhotometryFileTypeDetector"/>.
        /// </summary>
        /// <returns>Returns an instance of <see cref="IPhotometryFileTypeDetector"/>.</returns>
        public IPhotometryFileTypeDetector CreateFileTypeDetector()
            => Dial.PhotometrySuite.Import.Module.CreateFileTypeDetector();

        /// <summary>
        /// Creates an instance of <see cref="IPolarLdcSettings"/>.
        /// </summary>
        /// <returns>Returns an instance of <see cref="IPolarLdcSettings"/>.</returns>
        public IPolarLdcSettings CreatePolarSettings()
            => Dial.PhotometrySuite.Charts.Module.ChartSettings.CreateForPolarLdc();

        /// <summary>
        /// Creates an instance of <see cref="IPolarLdcChart"/>.
        /// </summary>
        /// <param name="photometryData">An instance of <see cref="IPhotometryData"/>.</param>
        /// <param name="settings">An instance of <see cref="IPolarLdcSettings"/>.</param>
        /// <returns>Returns an instance of <see cref="IPolarLdcChart"/>.</returns>
        public IPolarLdcChart CreatePolarChart(IPhotometryData photometryData, IPolarLdcSettings settings)
            => Dial.PhotometrySuite.Charts.Module.Charts.CreatePolarLdcChart(photometryData, settings);

        /// <summary>
        /// Creates an instance of <see cref="IPhotometryData"/>.
        /// </summary>
        /// <param name="lorReturnMode">Defines behavior when returning lor file content.</param>
        /// <returns>Returns an instance of <see cref="IPhotometryData"/>.</returns>
        public IPhotometryData CreatePhotometryData(LorReturnMode lorReturnMode)
            => Dial.PhotometrySuite.Core.Module.CreatePhotometryData(lorReturnMode);

        /// <summary>
        /// Creates an instance of <see cref="IPhotometryData"/>.
        /// </summary>
        /// <param name="leo">An instance of <see cref="ILightEmittingObject"/>.</param>
        /// <param name="lorReturnMode">Defines behavior when returning lor file content.</param>
        /// <returns>Returns an instance of <see cref="IPhotometryData"/>.</returns>
        public IPhotometryData CreatePhotometryData(ILightEmittingObject leo, LorReturnMode lorReturnMode)
            => Dial.PhotometrySuite.Core.Module.CreatePhotometryData(leo, lorReturnMode);

        /// <summary>
        /// Creates an instance of <see cref="ILightDistribution"/>.
        /// </summary>
        /// <param name="cAngles">C angles.</param>
        /// <param name="gAngles">G angles.</param>
        /// <param name="intensities">Intensity values.</param>
        /// <param name="symmetry">The symmetry type of the distribution.</param>
        /// <param name="flux">Flux value.</param>
        /// <param name="isAbsolute">Distribution has absolute values.</param>
        /// <returns>Returns an instance of <see cref="ILightDistribution"/>.</returns>
        public ILightDistribution CreateLightDistribution(
            double[] cAngles,
            double[] gAngles,
            double[] intensities,
            LdtSymmetry symmetry,
            double flux = 0,
            bool isAbsolute = false)
            => Dial.PhotometrySuite.Core.Module.CreateLightDistribution(
                null,
                cAngles,
                gAngles,
                intensities,
                symmetry.ToPhotometrySuite(),
                flux,
                isAbsolute,
                0.05);

        /// <summary>
        /// Creates an instance of <see cref="ILightEmittingObject"/>.
        /// </summary>
        /// <param name="lightDistribution">An instance of <see cref="ILightDistribution"/>.</param>
        /// <returns>Returns an instance of <see cref="ILightEmittingObject"/>.</returns>
        public ILightEmittingObject CreateLightEmittingObject(ILightDistribution lightDistribution)
            => Dial.PhotometrySuite.Core.Module.CreateLightEmittingObject(lightDistribution);

        /// <summary>
        /// Creates an instance of <see cref="IEquipmentMutable"/>.
        /// </summary>
        /// <param name="lampData">An instance of <see cref="IUldLampData"/>.</param>
        /// <returns>Returns an instance of <see cref="IEquipmentMutable"/>.</returns>
        public IEquipmentMutable CreateEquipment(IUldLampData lampData)
        {
            // Lamp name and colour come only from the first entry of Texts, and further entries
            // are ignored. An empty Texts fails on the index before any equipment is created.
            // Count, flux, colour index and load are passed through unchanged.
            return Dial.PhotometrySuite.Core.Module.CreateEquipment(
                lampData.NoLamps,
                lampData.Texts[0].Name,
                lampData.TotalFlux,
                lampData.Texts[0].Color,
                lampData.ColorIndex,
                lampData.TotalLoad);
        }

        /// <summary>
        /// Write photometry data to an ldt file.
        /// </summary>
        /// <param name="data">An instance of <see cref="IPhotometryData"/> containing photometry data.</param>
        /// <returns>Returns the content of an ldt file as byte array.</returns>
        public byte[] WritePhotometryDataToLdt(IPhotometryData data)
            => Dial.PhotometrySuite.Export.Module.CreateLdtExport().ExportAsByteArray(data, Encoding.Default);
    }
}
