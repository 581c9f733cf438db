/*
 * Builds a sorted set of the distinct DCLightDistribution values found on the articles.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class DcLightDistributionQuery : IQuery<string>
{
    public HashSet<string> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        HashSet<string> result = [];

        // An article is read only if at least one of its entries is non-blank. Once it passes,
        // every entry except the one with Id 9 is taken, blank ones included.
        foreach (var item in dataContext.Where(article => article.DCLightDistribution.Exists(x => !string.IsNullOrWhiteSpace(x.Value))).SelectMany(a => a.DCLightDistribution.Where(dc => dc.Id != 9).Select(dc => dc.Value)).OrderBy(x => x))
        {
            result.Add(item);
        }

        return result;
    }
}
