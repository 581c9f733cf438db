// The numbers below are stored in the catalogue database (Node.NodeTypeID, Link.ChildTableNameID,
// Information.InformationTypeID, ...). Where the stored data fixes a number (the SQL literals and
// comments of the repositories and fix tools), the member carries exactly that number; the
// remaining numbers were chosen once and must not change. Members with the same number (for
// example TableNames.NodeXNode and TableNames.Node) name the same stored value twice.
namespace StructureEnums
{
    /// <summary>
    /// The tables of the catalogue database. The value is the ID of the table in the TableName
    /// table and is written to Link.ChildTableNameID; the name is the table's name in SQL.
    /// </summary>
    public enum TableNames
    {
        Article = 0,
        Information = 1,
        NodeSubType = 2,
        LampMF = 3,
        Spectrum = 4,
        Node = 5,
        MountingTypeMapping = 6,
        LanguageDependentInfo = 7,
        NodeType = 8,
        PhotometryData = 9,
        InformationType = 10,
        LanguageDependentInfoType = 11,
        LampData = 12,
        Geometry = 13,
        GeometryModification = 14,
        MountingInformation = 16,
        LightEmittingObjMF = 17,
        GeometryHeightLightEmittingObject = 18,
        Mounting = 19,
        MountingOptional = 20,
        FileName = 26,

        /// <summary>
        /// Older names of node links: a link between two nodes goes to NodeLink.
        /// </summary>
        NodeXNode = Node,
        NodeLink = Node,
        DealsProducts = Node,
        Geometrycombi = Node,
        /// <summary>
        /// Older names of the language dependent information table.
        /// </summary>
        LanguageDependentInformation = LanguageDependentInfo,
        DealsLanguageInfo = LanguageDependentInfo,
        /// <summary>
        /// File nodes link their FileName row.
        /// </summary>
        File = FileName
    }

    /// <summary>
    /// Table names handed to GetNextFreeId as text.
    /// </summary>
    public static class RepositoryTables
    {
        public const string Node = nameof(TableNames.Node);
        public const string Information = nameof(TableNames.Information);
        public const string LanguageDependentInfo = nameof(TableNames.LanguageDependentInfo);
        public const string FileName = nameof(TableNames.FileName);
        public const string FileContent = "FileContent";
    }

    /// <summary>
    /// Kinds of lists linked below a node; each value is the TableNames value of its table.
    /// </summary>
    public enum NodeListTypes
    {
        Node = TableNames.Node,
        Information = TableNames.Information,
        LanguageDependentInformation = TableNames.LanguageDependentInfo,
        LampMF = TableNames.LampMF,
        Spectrum = TableNames.Spectrum
    }

    /// <summary>
    /// Column positions of a "SELECT * FROM Spectrum" row.
    /// </summary>
    public enum ListPosition
    {
        ID = 0,
        Label = 1
    }
}

namespace StructureEnums.Search
{
    // The search part of the enumerations; StructureRepository imports it, no member is read.
}
