/*
 * Flattens the Application entries of all articles into their Value strings, sorts them and
 * returns each distinct string once.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public sealed class ApplicationQuery : IQuery<string>
{
    public HashSet<string> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        HashSet<string> result = [];

        // The set uses default string equality, so values that differ only by case are both kept.
        foreach (string item in dataContext.SelectMany(article => article.Application.Select(a=>a.Value)).OrderBy(x => x))
        {
            result.Add(item);
        }

        return result;
    }
}
