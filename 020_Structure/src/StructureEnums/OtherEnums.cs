namespace StructureEnums
{
    /// <summary>
    /// Database systems a catalogue database can live in.
    /// </summary>
    public enum DatabaseTypes
    {
        Access = 0,
        SQLServer = 1,
        MySQL = 2
    }

    /// <summary>
    /// Kinds of products an accessory belongs to.
    /// </summary>
    public enum AccessoryProductType
    {
        Luminaire = 0,
        Lamp = 1
    }

    /// <summary>
    /// Kinds of accessories.
    /// </summary>
    public enum AccessoryType
    {
    }

    /// <summary>
    /// Sections a dynamic attribute is shown in.
    /// </summary>
    public enum DynamicAttributeSection
    {
    }

    /// <summary>
    /// Value types of a dynamic attribute.
    /// </summary>
    public enum DynamicAttributeType
    {
    }

    /// <summary>
    /// FileContent.FileCategory. Pictures carry a reduced image.
    /// </summary>
    public enum FileCategories
    {
        Picture = 1
    }

    /// <summary>
    /// GeometryModification.Axis.
    /// </summary>
    public enum GeometryModificationAxis
    {
        X = 0,
        Y = 1,
        Z = 2
    }

    /// <summary>
    /// Actions written to the _Logging table.
    /// </summary>
    public enum LoggingEvent
    {
        UnhandledException = 0,
        UpdateDone = 1,
        UpdateDBStructure = 2,
        DbUpdateStarted = 3,
        DbUpdateFinished = 4
    }

    /// <summary>
    /// LUMsearch attributes (LS_AttributeValues.AttributeID) read by the LUMsearch fixers.
    /// </summary>
    public enum LS_Attributes
    {
        IP1 = 1000,
        IP2 = 1001,
        IK00 = 1010,
        IK01 = 1011,
        IK02 = 1012,
        IK03 = 1013,
        IK04 = 1014,
        IK05 = 1015,
        IK06 = 1016,
        IK07 = 1017,
        IK08 = 1018,
        IK09 = 1019,
        IK10 = 1020,
        ApplianceClass0 = 1030,
        ApplianceClassI = 1031,
        ApplianceClassII = 1032,
        ApplianceClassIII = 1033
    }

    /// <summary>
    /// How the light emitting surface of a LEO takes its geometry, stored as the numeric content
    /// of its information. Overrideable and NotOverrideable replace the older switch.
    /// </summary>
    public enum OverrideModelGeometryEnum
    {
        Off = 0,
        OnStructure = 1,
        OnSubItem = 2,
        Override = 3,
        SphericalRectangle = 4,
        Overrideable = 5,
        NotOverrideable = 6
    }

    /// <summary>
    /// Order of the content of a group.
    /// </summary>
    public enum SortMode
    {
        Number = 0,
        Alphabetical = 1
    }

    /// <summary>
    /// Spectrum.Type.
    /// </summary>
    public enum SpectrumTypes
    {
        SPD = 1
    }
}
