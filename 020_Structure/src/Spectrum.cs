using System;

namespace Structure
{
    /// <summary>
    /// One row of the Spectrum table: a named spectral distribution (its data as text) of a type
    /// (SpectrumTypes).
    /// </summary>
    [Serializable]
    public class Spectrum
    {
        public Spectrum(int id, string label, string content)
            : this(id, label, content, 0)
        {
        }

        public Spectrum(int id, string label, string content, int type)
        {
            ID = id;
            Label = label;
            Content = content;
            Type = type;
        }

        public int ID { get; set; }

        public string Label { get; set; }

        public string Content { get; set; }

        public int Type { get; set; }
    }
}
