using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// A template node: texts and the nodes linked below it.
    /// </summary>
    [Serializable]
    public class Template : BasicObject
    {
        public List<Node> SubNodes { get; set; } = new List<Node>();
    }
}
