using System;
using System.Collections.Generic;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A channel of a module.
    /// </summary>
    [Serializable]
    public class Channel : BasicObject
    {
        public Channel()
        {
            NodeType = (int)NodeTypes.Channel;
        }

        /// <summary>
        /// The lamps and equipment of the channel, linked below it.
        /// </summary>
        public List<Geometry> Geometries { get; set; } = new List<Geometry>();
    }
}
