/*
 * Holds a spectrum's color temperature, type, frequency count and data values; SpectrumData starts
 * as an empty list, not null.
 */
using System.Collections.Generic;
using M3DToolBox.Abstract.Enums;

namespace M3DToolBox.Impl.Textures
{
    public class Spectrum
    {
        public double SpectrumColorTemperature { get; set; }

        public SpectrumType SpectrumType { get; set; }

        public int FrequencyCount { get; set; }

        public IList<double> SpectrumData { get; set; }

        public Spectrum()
        {
            SpectrumData = new List<double>();
        }
    }
}
