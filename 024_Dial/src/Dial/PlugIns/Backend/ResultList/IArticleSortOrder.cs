using Dial.PlugIns.Models;

namespace Dial.PlugIns.Backend.ResultList;

/// <summary>
/// The sort choices offered for the result list.
/// </summary>
public interface IArticleSortOrder
{
    List<SortDefinition> SortOrder { get; }
}
