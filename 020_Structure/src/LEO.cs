using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// A light-emitting object of a data item, as the luminaire data export collects it from a
    /// geometry combination: its light-emitting surface, filters and lamp data.
    /// </summary>
    [Serializable]
    public class LEO
    {
        public PhotometricGeometry LightEmittingSurface { get; set; }

        public Filter Filter { get; set; }

        public List<Filter> FilterOptionals { get; set; } = new List<Filter>();

        public LampData LampData { get; set; }

        public List<LampData> LampDataOptionals { get; set; } = new List<LampData>();
    }
}
