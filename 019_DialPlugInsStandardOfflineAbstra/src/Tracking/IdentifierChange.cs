/*
 * Kinds of instance-identifier transitions between custom, default and Ralneren identifiers.
 */
namespace Dial.PlugIns.Standard.Offline.Abstractions.Tracking;

public enum IdentifierChange
{
    CustomToRalneren,
    RalnerenToCustom,
    RalnerenToRalneren,
    DefaultToRalneren,
    RalnerenToDefault,
}
