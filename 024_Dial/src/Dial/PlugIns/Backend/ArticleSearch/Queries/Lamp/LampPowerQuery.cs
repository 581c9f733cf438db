/*
 * Gathers lamp power values per article: one value for each of its own lamps with positive power,
 * plus one summed value for each module. The distinct values are returned as a set.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;

public class LampPowerQuery : IQuery<double>
{
    public HashSet<double> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        // There is no sort step here, so values reach the set in article order.
        IEnumerable<double> values = dataContext.SelectMany(article =>
        {
            bool hasModules = article.Modules.Any();
            List<double> powerValues = article.Lamps
                .Where(l => l.Power > 0)
                .Select(l => l.Power)
                .ToList();
    
            if (hasModules)
            {
                // Each module adds the total power of its channels with positive lamp power. For
                // example, 10 and 15 give 25.
                powerValues.AddRange(article.Modules.Select(module => module.Channels.Where(c => c.Lamp.Power > 0).Sum(channel => channel.Lamp.Power)));
            }

            // Removes totals of 0 from modules with no qualifying channel.
            return powerValues.Where(p => p > 0);
        });

        HashSet<double> result = [];
        foreach (double value in values) result.Add(value);

        return result;
    }
}
