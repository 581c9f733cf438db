using System;
using System.Collections.Generic;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A hierarchy of one language, or an item of it: its texts, the items below it and the
    /// groups assigned to it.
    /// </summary>
    [Serializable]
    public class Hierarchy : BasicObject
    {
        public Hierarchy()
        {
            NodeType = (int)NodeTypes.Hierarchy;
        }

        /// <summary>
        /// The language of a hierarchy, kept as its dial-defined information (0 when there is
        /// none). Items have none of their own.
        /// </summary>
        public int LanguageID
        {
            get { return (int)GetDialDefinedInfoValue(InfoTypes.LanguageID, 0.0); }
            set { SetDialDefinedInfoValue(InfoTypes.LanguageID, value); }
        }

        /// <summary>
        /// In their order below this node.
        /// </summary>
        public List<Hierarchy> Items { get; set; } = new List<Hierarchy>();

        /// <summary>
        /// Node ids of the groups assigned to this node.
        /// </summary>
        public List<int> GroupIds { get; set; } = new List<int>();
    }
}
