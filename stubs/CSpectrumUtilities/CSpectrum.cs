// Stand-in for the design program's spectrum library (CSpectrumUtilities): a spectrum read from
// its text form, resampled to the 81 wavelengths a ULD holds (380-780 nm in 5 nm steps).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CSpectrumUtilities
{
    /// <summary>
    /// A spectrum: pairs of wavelength (nm) and relative intensity, sorted by wavelength. The text
    /// form holds one pair a line (or separated by ';'), wavelength and value separated by a blank,
    /// a tab or '=', with '.' as the decimal separator.
    /// </summary>
    public class CSpectrum
    {
        public const double FirstWavelength = 380;
        public const double LastWavelength = 780;
        public const double Step = 5;

        private readonly List<KeyValuePair<double, double>> _pairs;

        public CSpectrum(string content, string label)
        {
            Label = label;
            _pairs = (content ?? string.Empty)
                .Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { ' ', '\t', '=' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(parts => parts.Length == 2)
                .Select(parts => new KeyValuePair<double, double>(
                    double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)))
                .OrderBy(pair => pair.Key)
                .ToList();
        }

        private CSpectrum(string label, List<KeyValuePair<double, double>> pairs)
        {
            Label = label;
            _pairs = pairs;
        }

        public string Label { get; }

        public int DataPairCount => _pairs.Count;

        /// <summary>
        /// The spectrum at 380, 385, ... 780 nm, linear between its pairs and held at the value of
        /// the nearest end outside them.
        /// </summary>
        public CSpectrum Interpolate()
        {
            if (_pairs.Count == 0) throw new InvalidOperationException("The spectrum " + Label + " has no values.");

            var pairs = new List<KeyValuePair<double, double>>();
            for (double wavelength = FirstWavelength; wavelength <= LastWavelength; wavelength += Step)
            {
                pairs.Add(new KeyValuePair<double, double>(wavelength, ValueAt(wavelength)));
            }
            return new CSpectrum(Label, pairs);
        }

        /// <summary>
        /// The intensities at the ULD's 81 wavelengths.
        /// </summary>
        public CSpectrumUldValues ConvertToULDValues()
        {
            CSpectrum sampled = _pairs.Count == 81 && _pairs[0].Key == FirstWavelength ? this : Interpolate();
            return new CSpectrumUldValues { m_arrdIntensities = sampled._pairs.Select(p => p.Value).ToArray() };
        }

        private double ValueAt(double wavelength)
        {
            if (wavelength <= _pairs[0].Key) return _pairs[0].Value;
            for (int i = 1; i < _pairs.Count; i++)
            {
                if (wavelength <= _pairs[i].Key)
                {
                    var low = _pairs[i - 1];
                    var high = _pairs[i];
                    return low.Value + (high.Value - low.Value) * (wavelength - low.Key) / (high.Key - low.Key);
                }
            }
            return _pairs[_pairs.Count - 1].Value;
        }
    }

    /// <summary>
    /// A spectrum as the ULD keeps it.
    /// </summary>
    public class CSpectrumUldValues
    {
        public double[] m_arrdIntensities;
    }
}
