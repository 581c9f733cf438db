using System;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A row of the Node table as the tree readers return it: id, node type and sub type. The c*
    /// constants name its table and columns (cNodeIDColumn is the parameter name of a node id).
    /// </summary>
    [Serializable]
    public class Node
    {
        public const string cTableName = "Node";
        public const string cIDColumn = "ID";
        public const string cNodeIDColumn = "NodeID";
        public const string cNodeTypeIDColumn = "NodeTypeID";
        public const string cNodeSubTypeIDColumn = "NodeSubTypeID";
        public const string cLabelColumn = "Label";

        public Node(int id, NodeTypes type, NodeSubTypes subType)
        {
            Id = id;
            Type = type;
            SubType = subType;
        }

        public int Id { get; }

        public NodeTypes Type { get; }

        public NodeSubTypes SubType { get; }
    }
}
