using Dial.PlugIns.Models.Enums;

namespace Dial.PlugIns.Models;

/// <summary>
/// One sort choice of the result list.
/// </summary>
public class SortDefinition
{
    public string DisplayText { get; set; }
    public SortValue SortValue { get; set; }
    public SortOrder Order { get; set; }
}
