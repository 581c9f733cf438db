using System;

namespace Structure
{
    /// <summary>
    /// The lamp data of a light-emitting object, as the luminaire data export collects it from a
    /// geometry combination: the equipment with either a lamp or a module. Sorting follows the
    /// equipment's order.
    /// </summary>
    [Serializable]
    public class LampData : IComparable<LampData>
    {
        public Equipment Equip { get; set; }

        public LampGeometry Lamp { get; set; }

        public Module Module { get; set; }

        /// <summary>
        /// The number of the optional combination the lamp data was found in, -1 for none.
        /// </summary>
        public int OptionalID { get; set; } = -1;

        public int CompareTo(LampData other)
        {
            return Equip.CompareTo(other.Equip);
        }
    }
}
