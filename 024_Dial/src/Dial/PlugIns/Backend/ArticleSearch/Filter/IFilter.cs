using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
/// One criterion of the filter panel.
/// </summary>
public interface IFilter
{
    bool IsMatch(Article article);
}
