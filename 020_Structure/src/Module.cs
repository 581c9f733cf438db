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
        public List<Channel> Channels { get; set; } = new List<Channel>();
    }
}
