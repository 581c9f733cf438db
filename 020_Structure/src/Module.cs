using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// A light module: a geometry with channels of lamps.
    /// </summary>
    [Serializable]
    public class Module : Geometry
    {
        /// <summary>
        /// The module's own geometries, such as its photometric geometry.
        /// </summary>
        public List<Geometry> Geometries { get; set; } = new List<Geometry>();

        public List<Channel> Channels { get; set; } = new List<Channel>();
    }
}
