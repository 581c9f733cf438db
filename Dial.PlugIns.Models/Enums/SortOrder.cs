/*
 * Two sort directions; ASC, the first, is the enum's default value.
 */
namespace Dial.PlugIns.Models.Enums;

public enum SortOrder
{
    ASC,
    DESC
}
