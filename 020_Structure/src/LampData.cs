using System;

namespace Structure
{
    /// <summary>
    /// The lamp data of a light-emitting object: an equipment with either a lamp or a module. An
    /// optional one carries the number of the optional combination it came from (-1 otherwise).
    /// </summary>
    [Serializable]
    public class LampData
    {
        public Equipment Equip { get; set; }

        public LampGeometry Lamp { get; set; }

        public Module Module { get; set; }

        public int OptionalID { get; set; } = -1;
    }
}
