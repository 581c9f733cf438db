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
        Regions = Region,
        /// <summary>
        /// Accessories, the modifications an accessory combination makes to a product, and
        /// combinations of modifications. Their sub type names the product they are for:
        /// NodeSubTypes.Accessory for luminaires, NodeSubTypes.Lamp for lamps.
        /// </summary>
        Accessory = 25,
        Modification = 26,
        ModificationCombi = 27,
        /// <summary>
        /// A channel of a module, linked below it.
        /// </summary>
        Channel = 28,
        /// <summary>
        /// A hierarchy (its sub type is the hierarchy's type) and the items below it.
        /// </summary>
        Hierarchy = 29,
        HierarchyItem = 30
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
