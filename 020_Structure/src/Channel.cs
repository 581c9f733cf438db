using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// A channel of a module.
    /// </summary>
    [Serializable]
    public class Channel : BasicObject
    {
        /// <summary>
        /// The channel's equipment and lamps.
        /// </summary>
        public List<Geometry> Geometries { get; set; } = new List<Geometry>();
    }
}
