using System;
using System.Collections.Generic;
using System.Linq;

namespace Structure
{
    /// <summary>
    /// A channel of a module: its geometries, among them the channel's equipment and lamp.
    /// </summary>
    [Serializable]
    public class Channel : BasicObject
    {
        public List<Geometry> Geometries { get; set; } = new List<Geometry>();

        public LampGeometry Lamp
        {
            get { return Geometries.OfType<LampGeometry>().FirstOrDefault(); }
        }

        public Equipment Equipment
        {
            get { return Geometries.OfType<Equipment>().FirstOrDefault(); }
        }
    }
}
