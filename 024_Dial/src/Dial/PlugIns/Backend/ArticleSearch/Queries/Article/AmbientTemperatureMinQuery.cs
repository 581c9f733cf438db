/*
 * Reads each article's TemperatureFrom value, sorts the values in ascending order and keeps one
 * copy of each distinct value in the returned set.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class  AmbientTemperatureMinQuery : IQuery<double>
{
    public HashSet<double> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        HashSet<double> set = [];

        foreach (double item in dataContext.Select(article => article.TemperatureFrom).OrderBy(x => x))
        {
            set.Add(item);
        }

        return set;
    }
}
