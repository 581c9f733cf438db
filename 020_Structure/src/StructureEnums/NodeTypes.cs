namespace StructureEnums
{
    /// <summary>
    /// Node types (Node.NodeTypeID, table NodeType).
    /// </summary>
    public enum NodeTypes
    {
        Article = 0,
        Articles = Article,
        Geometry = 1,
        GeometryAccessory = Geometry,
        Catalogue = 4,
        File = 5,
        Hardware = 6,
        Module = Hardware,
        DesignCategory = 7,
        Equipment = DesignCategory,
        Controlgear = DesignCategory,
        Template = 21,
        GeneralInfo = 9,
        Assembly = 10,
        Country = 11,
        MountingInfo = TableNames.Mounting,
        MountingOptionals = TableNames.MountingOptional,
        Region = 33,
        Regions = Region
    }

    /// <summary>
    /// Node types used by groups.
    /// </summary>
    public enum NodeType
    {
        Catalogue = NodeTypes.Catalogue,
        File = NodeTypes.File,
        Group = 12
    }

    /// <summary>
    /// Node types of the geometry objects.
    /// </summary>
    public enum GeometryNodeTypes
    {
        geoEquipment = Node.TreeNode.Equipment,
        geoModule = NodeTypes.Module
    }

    /// <summary>
    /// Node IDs of the top nodes. Every node up to TranslatableObject is a top node.
    /// </summary>
    public static class TopNode
    {
        public const int Assigned = 8;
        public const int Pool = 9;
        public const int TranslatableObject = 10;
    }

    /// <summary>
    /// Node types and subtypes of the tree objects.
    /// </summary>
    public static class Node
    {
        public enum TreeNode
        {
            Equipment = 1,
            File = NodeTypes.File,
            DesignCategory = NodeTypes.DesignCategory,
            DynamicAttribute = 13
        }

        public enum TreeEquipmentType
        {
            Equipment = 1,
            Filter = NodeSubTypes.Filter
        }

        public enum TreeFileType
        {
            Photometry = 3,
            Picture = 5
        }
    }
}
