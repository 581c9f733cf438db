using System;

namespace Structure
{
    /// <summary>
    /// The lamps of a light-emitting object: an equipment with either a lamp or a module.
    /// OptionalID numbers the optional geometry combination the data comes from (-1: none).
    /// Sorting orders lamp data by their equipment.
    /// </summary>
    [Serializable]
    public class LampData : IComparable<LampData>
    {
        public Equipment Equip { get; set; }

        public LampGeometry Lamp { get; set; }

        public Module Module { get; set; }

        public int OptionalID { get; set; } = -1;

        public int CompareTo(LampData other)
        {
            if (Equip == null || other?.Equip == null)
            {
                return 0;
            }

            return Equip.CompareTo(other.Equip);
        }
    }
}
