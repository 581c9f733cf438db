namespace Dial.PlugIns.Standard.Offline.Abstractions.Tracking
{
    /// <summary>
    /// Only RalnerenInstanceIdentifier is nullable; the other two identifiers are declared
    /// non-nullable.
    /// </summary>
    public record IdentifierSwitch(string? RalnerenInstanceIdentifier, IdentifierChange identifierChange, string CustomInstanceIdentifier, string oldRalnerenInstanceIdentifier) ;
}
