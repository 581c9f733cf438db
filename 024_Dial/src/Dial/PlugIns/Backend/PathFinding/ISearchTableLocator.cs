using Dial.PlugIns.Models;
using Dial.PlugIns.Models.Enums;

namespace Dial.PlugIns.Backend.PathFinding;

/// <summary>
/// Finds the search tables of the catalogues under a root folder.
/// </summary>
public interface ISearchTableLocator
{
    List<SearchTableLocationInformation> GetSearchTablePaths(string rootPath, int lcid, SearchTableFileFormats fileFormat);
}
