/*
 * Computes luminous efficacy per article as Flux divided by Power, for example 1000 / 10 = 100,
 * and returns the distinct ratios in ascending order.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class EfficacyQuery : IQuery<double>
{
    public HashSet<double> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        HashSet<double> result = [];

        // Requiring both values to be above 0 rules out division by zero. A null article makes
        // a?.Flux > 0 false, so it is skipped.
        foreach (var item in dataContext.Where(a => a?.Flux > 0 && a?.Power > 0).Select(article => article.Flux / article.Power).OrderBy(x => x))
        {
            result.Add(item);
        }

        return result;
    }
}
