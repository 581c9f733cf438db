using System;

namespace Structure
{
    /// <summary>
    /// The label of a catalogue database.
    /// </summary>
    [Serializable]
    public class DatabaseLabel
    {
    }
}
