using System;

namespace StructureEnums
{
    /// <summary>
    /// Node subtypes (Node.NodeSubTypeID, table NodeSubType). The number is unique within a node
    /// type: geometries, files and design categories each count on their own.
    /// </summary>
    public enum NodeSubTypes
    {
        Default = 0,
        Equipment = 1,
        Lamp = 2,
        PhotometricDataTable = 3,
        /// <summary>
        /// Photometric (LDC) file nodes.
        /// </summary>
        PhotometryFile = 3,
        LDC = PhotometryFile,
        LuminaireCase = 4,
        Filter = 5,
        Accessory = 7,
        LampsNode = 8,
        Designapplication = 9,
        Fields = 10,
        cModuleSimple = 11,
        cModuleSegmented = 12,
        Templates = 13,
        OpenWorkspace = 14,
        ProjectRegion = 15,
        DcLampCatalog = 16,
        DcDesign = 17,
        DcComfort = 19,
        DcEfficiency = 20,
        DcCeilingHeight = 21,
        /// <summary>
        /// Enumerations such as the lamp types.
        /// </summary>
        Enumeration = 22,
        DcBeamAngles = 23,
        DcLightCurve = 24,
        DcLightControl = 25,
        DcLightDistribution = 26,
        DCIP = 28,
        Adjustability = 29,
        Lift = 30
    }

    /// <summary>
    /// Subtypes of the geometry nodes.
    /// </summary>
    public enum GeometrySubTypes
    {
        geoCustomGeometry = NodeSubTypes.Default,
        geoEquipment = NodeSubTypes.Equipment,
        geoLampGeometry = NodeSubTypes.Lamp,
        geoPhotometricSolid = NodeSubTypes.PhotometricDataTable,
        geoFilter = NodeSubTypes.Filter
    }

    /// <summary>
    /// Subtypes of the design category nodes.
    /// </summary>
    public enum DesignCategoryTypes
    {
        LampType = NodeSubTypes.Enumeration
    }

    /// <summary>
    /// Marks written into the status information of a node (lamps) and the article status bits.
    /// </summary>
    [Flags]
    public enum NodeMarkedStates
    {
        LampIsDel = 1,
        ArticleStateDeleted = 2
    }

    /// <summary>
    /// Content of the status information of a node.
    /// </summary>
    public enum Status
    {
        Deleted = NodeMarkedStates.LampIsDel
    }

    /// <summary>
    /// Bits of _ArticleStatus.ArticleStatusID.
    /// </summary>
    [Flags]
    public enum ArticleStatus
    {
        Archived = 4
    }

    /// <summary>
    /// The deleted bit of _ArticleStatus.ArticleStatusID.
    /// </summary>
    public enum ArticleStatusID
    {
        Deleted = NodeMarkedStates.ArticleStateDeleted
    }
}
