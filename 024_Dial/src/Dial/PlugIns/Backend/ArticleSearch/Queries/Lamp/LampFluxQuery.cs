/*
 * Gathers lamp flux values per article: one value for each of its own lamps with positive flux,
 * and one total for each module. The values are then sorted and reduced to distinct numbers.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;

public class LampFluxQuery : IQuery<double>
{
    public HashSet<double> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        IOrderedEnumerable<double> values = dataContext.SelectMany(article =>
        {
            bool hasModules = article.Modules.Any();
            List<double> fluxValues = article.Lamps.Where(l => l.Flux > 0).Select(l => l.Flux).ToList();

            if (hasModules)
            {
                // A module contributes the sum of its channels' positive lamp fluxes. For example,
                // channels of 800 and 1200 give 2000.
                fluxValues.AddRange(article.Modules.Select(module => module.Channels.Where(c => c.Lamp.Flux > 0).Sum(channel => channel.Lamp.Flux)));
            }

            // Drops module totals of 0, which occur when no channel has a positive flux.
            return fluxValues.Where(p => p > 0);
        }).OrderBy(x => x);

        HashSet<double> result = [];
        foreach (double value in values) result.Add(value);

       return result;
    }
}
