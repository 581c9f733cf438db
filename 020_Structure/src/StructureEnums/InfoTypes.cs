namespace StructureEnums
{
    /// <summary>
    /// Information types (Information.InformationTypeID, table InformationType), dial defined.
    /// Some of them also name the type of a language dependent information.
    /// </summary>
    public enum InfoTypes
    {
        Manufacturer = 1,
        ProductName = 2,
        ProductLabel = 3,
        NoLamps = 4,
        TotalLoad = 5,
        StandbyPower = 6,
        ChargingPower = 7,
        Comment = 9,
        /// <summary>
        /// The design category's DX ID; as a language dependent information type, the name.
        /// </summary>
        DxID = 10,
        Name = DxID,
        DesignIndex = 11,
        Position = 12,
        StandardLampID = 13,
        LanguageID = 14,
        InternalName = 15,
        EmergencyBallastLumenFactor = 16,
        FluxCorrectionFactor = 17,
        LampCanOverridePhotometry = 18,
        Catalog_Designation = 20,
        DynamicAttribute = 21,
        DDT_ROTATION_ORDER = 22,
        DDT_FARBWERTEAUSWAHL_FOCORopetITEMMS = 23,
        INFOTYPE_SortNo = 24,
        UpdateGUID = 25,
        INFOTYPE_UPDATE_GUID = UpdateGUID,
        INFOTYPE_GROUPNAME = 27,
        INFOTYPE_GROUPDESCRIPTION = 28,
        ApplianceClass = 34,
        IkRating = 35,
        /// <summary>
        /// The OverrideModelGeometryEnum of a light-emitting surface (OverrideModelGeometryEnumFixer).
        /// </summary>
        OverrideModelGeometry = 69
    }

    /// <summary>
    /// Information types read on lamps.
    /// </summary>
    public enum Information
    {
        Status = 8,
        Comment = InfoTypes.Comment,
        Guid = InfoTypes.UpdateGUID
    }

    /// <summary>
    /// Information types read on articles, groups and regions.
    /// </summary>
    public enum InformationType
    {
        UpdateGUID = InfoTypes.UpdateGUID,
        ParentID = 26,
        SortNo = InfoTypes.INFOTYPE_SortNo,
        ImportSchnittstelleAuswahlDefinition = 29,
        RegionName = 30
    }

    /// <summary>
    /// Information types read on nodes.
    /// </summary>
    public enum InformationTypes
    {
        Status = Information.Status,
        Invalid_photometry = 31
    }

    /// <summary>
    /// Information types read on geometries.
    /// </summary>
    public enum InformationTypeID
    {
        name = 33,
        parentruleitemid = InformationType.ParentID
    }

    /// <summary>
    /// Value of the DialDefined column for the types defined by this program.
    /// </summary>
    public enum DialDefinedValues
    {
        DialDefined = 1
    }

    /// <summary>
    /// Language dependent information types (LanguageDependentInfo.LanguageDependentInfoTypeID,
    /// table LanguageDependentInfoType), dial defined.
    /// </summary>
    public enum LanguageDependentInfoTypes
    {
        Name = 0,
        ArticleName = Name,
        Number = 1,
        ArticleNumber = Number,
        Description = 2,
        ArticleDescription = Description,
        LampColor = 4
    }

    /// <summary>
    /// Language dependent information type of the group texts.
    /// </summary>
    public enum LanguageDependentInformationType
    {
        TextOnly = 3
    }

    /// <summary>
    /// Language dependent information type of the mounting type names.
    /// </summary>
    public enum LanguageDependentInformationTypeEnums
    {
        MT = 8
    }
}
