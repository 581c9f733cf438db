using System;

namespace Structure
{
    /// <summary>
    /// A channel of a module, with its lamp.
    /// </summary>
    [Serializable]
    public class Channel : BasicObject
    {
        public LampGeometry Lamp { get; set; }
    }
}
