namespace Dial.PlugIns.Standard.Offline.Abstractions.Tracking;

/// <summary>
/// Notes an instance identifier change, keeping the previous Ralneren identifier alongside both
/// current ones.
/// </summary>
public record IdentifierSwitch(
    string RalnerenInstanceIdentifier,
    IdentifierChange identifierChange,
    string? CustomInstanceIdentifier,
    string? oldRalnerenInstanceIdentifier = null);
