/*
 * Collects the distinct Power values of all articles, sorted in ascending order.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class ArticlePowerQuery : IQuery<double>
{
    public HashSet<double> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        HashSet<double> result = [];

        // Zero and negative power values are left out, so the set holds only positive numbers.
        foreach (var item in dataContext.Where(a=>a.Power>0).Select(article => article.Power).OrderBy(x => x))
        {
            result.Add(item);
        }

        return result;
    }
}
