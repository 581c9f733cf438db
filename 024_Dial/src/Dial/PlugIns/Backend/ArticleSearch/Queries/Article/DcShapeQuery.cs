/*
 * Builds a sorted set of the distinct DCShape values found on the articles.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class DcShapeQuery : IQuery<string>
{
    public HashSet<string> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        HashSet<string> result = [];

        // An article with no non-blank shape is skipped. An article that passes adds all its
        // entries, including any blank ones.
        foreach (string item in dataContext.Where(article => article.DCShape.Exists(x => !string.IsNullOrWhiteSpace(x.Value))).SelectMany(a => a.DCShape.Select(dc => dc.Value)).OrderBy(x => x))
        {
            result.Add(item);
        }

        return result;
    }
}
