/*
 * License feature switches stored as ulong bit masks and split over several Flags enums. A license
 * is tested by AND-ing its mask with a member and built by OR-ing members together. Each enum is
 * its own type, so a bit position means something different in each one.
 */
namespace Structure
{
    using System;

    [Flags]
    public enum LicenseFeatures1 : ulong
    {
        /// <summary>
        /// Zero means no feature bit, and HasFlag(Standard) is true for every value, so test the
        /// other members instead of this one.
        /// </summary>
        Standard = 0UL,
        CreatePdfFromDB = 1UL << 0,
        AdvancedStati = 1UL << 1,
        UserDefinedMountingTypes = 1UL << 2,
        AdvancedGroups5 = 1UL << 3,
        AdvancedGroups10 = 1UL << 4,
        Hierarchy = 1UL << 5,
        EnableModels = 1UL << 6,
        AdditionalTexts = 1UL << 7,
        AdditionalFiles = 1UL << 8,
        MaintenanceSpecialLuminaire = 1UL << 9,
        CompactLuminaireInput = 1UL << 10,
        GraphicSpektraEditor = 1UL << 11,
        LDTExport = 1UL << 12,
        GroupPictures = 1UL << 13,
        LDTEditor = 1UL << 14,
        TimeBasedStati = 1UL << 15,
        DataImportExport = 1UL << 16,
        AccessoryManagement = 1UL << 17,
        MultiUser = 1UL << 18,
        DisableDesignCriteria = 1UL << 19,
        EnableExportCheckSettings = 1UL << 20,
        ExportGAEB = 1UL << 21,
        ExportB2063 = 1UL << 22,
        ULDExport = 1UL << 23,
        AdditionalLinks = 1UL << 24,
        AdditionalTextsLamp = 1UL << 25,
        AdditionalFilesLamp = 1UL << 26,
        AdditionalLinksLamp = 1UL << 27,
        GroupDescriptionText = 1UL << 28,
        AdditionalTextsGroup = 1UL << 29,
        AdditionalFilesGroup = 1UL << 30,
        AdditionalLinksGroup = 1UL << 31,
        ManufacturerInformation = 1UL << 32,
        LampGroups = 1UL << 33,
        AccessoryOrderMatters = 1UL << 34,
        AdditionalInfoTemplatesLamp = 1UL << 35,
        MarkLampAsPowerSupply = 1UL << 36,
        UserDefinedSockets = 1UL << 37,
        ArticleNameExport = 1UL << 38,
        EnableEmptyPhotometries = 1UL << 39,
        AdditionalInfoTemplatesLuminaire = 1UL << 40,
        AdditionalInfoTemplatesAccessory = 1UL << 41,
        AdditionalTextsAccessory = 1UL << 42,
        AdditionalFilesAccessory = 1UL << 43,
        AdvancedGroups20 = 1UL << 44,
        AdditionalInfoTemplatesGroups = 1UL << 45,
        AdditionalInfoTemplatesLampGroups = 1UL << 46,
        AdditionalTextsAccessoryCombi = 1UL << 47,
        AdditionalFilesAccessoryCombi = 1UL << 48,
        AccessoryFluxReductionFactor = 1UL << 49,
        DisableGroupRequirements = 1UL << 50,
        LampAccessoryManagement = 1UL << 51,
        ExcelExport = 1UL << 52,
        EnableRegionalizedProducts = 1UL << 53,
        SupportMultipleDatabases = 1UL << 54,
        EquipmentPosition = 1UL << 55,
        StandardReluxExport = 1UL << 56,
        OptionalArticleNumber = 1UL << 57,
        DynamicAttributeRules = 1UL << 58,
        DxLampExport = 1UL << 59,
        UseLeoShapeAsCaseShapeInPhotometryExportOption = 1UL << 60,
        ExportULDforEachEquipment = 1UL << 61,
        DialProvedLabel = 1UL << 62,
        /// <summary>
        /// Bit 63 is the highest bit of a ulong, so this enum has no free bit left for another
        /// member.
        /// </summary>
        IfcExport = 1UL << 63,
    }

    /// <summary>
    /// Like the enums below it, this one has no zero member, so default or an empty mask has no
    /// name and prints as 0.
    /// </summary>
    [Flags]
    public enum LicenseFeatures1_1 : ulong
    {
        EnablePhotometryRotationForExport = 1UL << 0,
        WriteAccessoryInfoToUserProperties = 1UL << 1,
    }

    [Flags]
    public enum LicenseFeatures2 : ulong
    {
        GroupNamesEdit = 1UL << 0,
    }

    [Flags]
    public enum LicenseFeatures3 : ulong
    {
        Demo = 1UL << 0,
        LampMode = 1UL << 1,
        LumSearchMode = 1UL << 2,
        FTPUpload = 1UL << 3,
        /// <summary>
        /// These two names also occur in LicenseFeatures1_1 at bits 0 and 1, so casting a value
        /// between the two enums would land on different members.
        /// </summary>
        EnablePhotometryRotationForExport = 1UL << 4,
        WriteAccessoryInfoToUserProperties = 1UL << 5,
        DisableSendToRalneren = 1UL << 6,
        DisablePhotometryExport = 1UL << 7,
    }

    /// <summary>
    /// Member names are L followed by a number. Bits are assigned in declaration order, not in the
    /// numeric order of the names, and only the lower 32 bits are used.
    /// </summary>
    [Flags]
    public enum LicenseFeatures4 : ulong
    {
        L1028 = 1UL << 0,
        L1029 = 1UL << 1,
        L1030 = 1UL << 2,
        L1031 = 1UL << 3,
        L1032 = 1UL << 4,
        L1033 = 1UL << 5,
        L1034 = 1UL << 6,
        L1035 = 1UL << 7,
        L1036 = 1UL << 8,
        L1038 = 1UL << 9,
        L1040 = 1UL << 10,
        L1041 = 1UL << 11,
        L1043 = 1UL << 12,
        L1044 = 1UL << 13,
        L1045 = 1UL << 14,
        L1048 = 1UL << 15,
        L1049 = 1UL << 16,
        L1050 = 1UL << 17,
        L1051 = 1UL << 18,
        L1053 = 1UL << 19,
        L1055 = 1UL << 20,
        L1060 = 1UL << 21,
        L1061 = 1UL << 22,
        L1062 = 1UL << 23,
        L1063 = 1UL << 24,
        L2052 = 1UL << 25,
        L2057 = 1UL << 26,
        L2067 = 1UL << 27,
        L2070 = 1UL << 28,
        /// <summary>
        /// Example: L1054 is bit 29 although its name sorts between L1053 (bit 19) and L1055 (bit
        /// 20), so do not derive a bit from the name.
        /// </summary>
        L1054 = 1UL << 29,
        L1042 = 1UL << 30,
        L1066 = 1UL << 31,
    }
}
