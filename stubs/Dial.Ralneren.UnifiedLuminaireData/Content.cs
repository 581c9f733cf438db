// Stand-in for the design program's luminaire-data COM library (Dial.Ralneren.UnifiedLuminaireData.Content):
// the spectrum a filter takes.
namespace Dial.Ralneren.UnifiedLuminaireData.Content
{
    public enum tagSpectrumType
    {
        /// <summary>
        /// Values converted from a spectrum object of the spectrum library.
        /// </summary>
        eSpectrumTypeCSpectrumObj = 1
    }

    public struct _SPECTRUM
    {
        /// <summary>
        /// The intensities at 380, 385, ... 780 nm.
        /// </summary>
        public double[] Values;
        public tagSpectrumType Type;
    }
}
