/*
 * Collects the distinct Flux values of all articles, sorted in ascending order.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class ArticleFluxQuery : IQuery<double>
{
    public HashSet<double> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        HashSet<double> set = [];

        // Articles with zero or negative flux are skipped, so 0 never enters the set.
        foreach (double item in dataContext.Where(a=>a.Flux>0).Select(article => article.Flux).OrderBy(x => x))
        {
            set.Add(item);
        }

        return set;
    }
}
