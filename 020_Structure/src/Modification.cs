using System;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A change an accessory combination makes to a luminaire (sub type Accessory) or a lamp (sub
    /// type Lamp), held in its information and language dependent information.
    /// </summary>
    [Serializable]
    public class Modification : BasicObject
    {
        public Modification()
        {
            NodeType = (int)NodeTypes.Modification;
            NodeSubType = (int)NodeSubTypes.Accessory;
        }
    }
}
