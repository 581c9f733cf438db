/*
 * Keys and fixed values used when building messages: part names, the entity name and version
 * stamped on ULD data, and target names.
 */
namespace DcfCommunication.Abstracts;

public static class KnownMessageParts {
    public const string Entity = "Entity";
    public const string EntityVersion = "EntityVersion";
    public const string ManufacturerName = "ManufName";
    public const string Flag = "Flag";
    public const string Valid = "Valid";
    public const string Target = "Target";
    public const string Uld = "ULD";
}

/// <summary>
/// DcfFramework writes these values into each ULD message under the Entity and EntityVersion keys.
/// </summary>
public static class KnownMessageContents {
    public static class UldData {
        public const string Entity = "Luminaire";
        public const int EntityVersion = 1;
    }
}

public static class KnownTargets {
    public const string RalnerenProject = "Project";
    public const string Database = "UserDatabase";
}
