using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// The mountings an article can choose from.
    /// </summary>
    [Serializable]
    public class MountingOptional : BasicObject
    {
        public List<Mounting> Mountings { get; set; } = new List<Mounting>();
    }
}
