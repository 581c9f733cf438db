using System;
using System.Collections.Generic;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// The modifications an accessory combination makes to an article.
    /// </summary>
    [Serializable]
    public class ModificationCombi : BasicObject
    {
        public ModificationCombi()
        {
            NodeType = (int)NodeTypes.ModificationCombi;
            NodeSubType = (int)NodeSubTypes.Accessory;
        }

        public List<Modification> Modifications { get; set; } = new List<Modification>();
    }
}
