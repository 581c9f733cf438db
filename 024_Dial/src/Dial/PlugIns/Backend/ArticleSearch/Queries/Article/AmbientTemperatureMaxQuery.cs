/*
 * Gathers every article's TemperatureTo value, sorts them in ascending order and adds them to a
 * set, so each distinct value appears only once.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class  AmbientTemperatureMaxQuery : IQuery<double>
{
    public HashSet<double> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        HashSet<double> result = [];

        foreach (double item in dataContext.Select(article => article.TemperatureTo).OrderBy(x => x))
        {
            result.Add(item);
        }
        
        return result;
    }
}
