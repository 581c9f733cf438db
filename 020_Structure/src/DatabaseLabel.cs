using System;

namespace Structure
{
    /// <summary>
    /// The label of a catalogue database: its internal name and the text shown for it.
    /// </summary>
    [Serializable]
    public class DatabaseLabel
    {
        public string InternalName { get; set; } = string.Empty;

        public string Label { get; set; } = string.Empty;
    }
}
