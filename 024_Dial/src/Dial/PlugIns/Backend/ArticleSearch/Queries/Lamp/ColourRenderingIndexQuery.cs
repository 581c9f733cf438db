/*
 * Collects colour rendering index values from each article's own lamps and, when the article has
 * modules, from the lamp of every module channel. The combined values are sorted and reduced to a
 * set of distinct integers.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;

public class ColourRenderingIndexQuery : IQuery<int>
{
    public HashSet<int> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        IOrderedEnumerable<int> orderedIndexes = dataContext.SelectMany(article =>
        {
            bool hasModules = article.Modules.Any();

            // Lamps with an index of 0 or less are left out.
            List<int> values = article.Lamps
                .Where(l => l.ColorIndex > 0)
                .Select(lamp => lamp.ColorIndex)
                .ToList();

            if (hasModules)
            {
                // Each channel adds its own value, so a module with three qualifying channels adds
                // three entries. The flux and power queries instead add one sum per module.
                values.AddRange(article.Modules.SelectMany(module => module.Channels
                    .Where(c => c.Lamp.ColorIndex > 0)
                    .Select(channel => channel.Lamp.ColorIndex)));
            }

            return values;
        }).OrderBy(x => x);

        HashSet<int> result = [];
        foreach (int index in orderedIndexes) 
            result.Add(index);
        return result;
    }
}
