using System;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// An accessory of luminaires (sub type Accessory) or of lamps (sub type Lamp).
    /// </summary>
    [Serializable]
    public class Accessory : BasicObject
    {
        public Accessory()
        {
            NodeType = (int)NodeTypes.Accessory;
            NodeSubType = (int)NodeSubTypes.Accessory;
        }

        /// <summary>
        /// Kept as the numeric content of its dial-defined information; 0 when there is none.
        /// </summary>
        public AccessoryType AccessoryType
        {
            get { return (AccessoryType)(int)GetDialDefinedInfoValue(InfoTypes.AccessoryType, 0.0); }
            set { SetDialDefinedInfoValue(InfoTypes.AccessoryType, (double)(int)value); }
        }
    }
}
