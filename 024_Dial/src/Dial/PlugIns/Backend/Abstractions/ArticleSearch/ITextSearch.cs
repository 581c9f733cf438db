/*
 * Narrows a list of articles to those matching a search text.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.Abstractions.ArticleSearch;

public interface ITextSearch
{
    List<Article> SearchByText(List<Article> articles, string searchValue);
}
