using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// A light-emitting object of a data item, as the luminaire data export collects it from a
    /// geometry combination: its photometric surface, its main lamp data or optional ones, and its
    /// filters. Sorting orders LEOs by their surface's SortNo.
    /// </summary>
    [Serializable]
    public class LEO : IComparable<LEO>
    {
        public PhotometricGeometry LightEmittingSurface { get; set; }

        public Filter Filter { get; set; }

        public List<Filter> FilterOptionals { get; set; } = new List<Filter>();

        public LampData LampData { get; set; }

        public List<LampData> LampDataOptionals { get; set; } = new List<LampData>();

        public int CompareTo(LEO other)
        {
            return (LightEmittingSurface?.SortNo ?? 0).CompareTo(other?.LightEmittingSurface?.SortNo ?? 0);
        }
    }
}
