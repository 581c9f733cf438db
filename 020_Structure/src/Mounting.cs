using System;

namespace Structure
{
    /// <summary>
    /// How an article is mounted: its MountingInformation row (type, height, default distance)
    /// and the design program's mounting type the type maps to.
    /// </summary>
    [Serializable]
    public class Mounting : BasicObject
    {
        /// <summary>
        /// The id of the MountingInformation row.
        /// </summary>
        public int MountingInfoID { get; set; } = -1;

        /// <summary>
        /// The id of the MountingTypeMapping row.
        /// </summary>
        public int MountingType { get; set; }

        public double MountingHeight { get; set; }

        public double DefaultDistance { get; set; }

        public int DialDefined { get; set; }

        public int RalnerenMountingType { get; set; }
    }
}
