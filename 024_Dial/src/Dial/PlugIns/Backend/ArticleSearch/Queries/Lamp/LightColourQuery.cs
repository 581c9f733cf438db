/*
 * Collects the non-blank Color strings of article lamps and module channel lamps, sorts them and
 * builds a set that ignores case.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;

public class LightColourQuery : IQuery<string>
{
    public HashSet<string> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
        => new (dataContext.SelectMany(article => {
                bool hasModules = article.Modules.Any();
                var selectedProperties = article.Lamps.Where(l => !string.IsNullOrWhiteSpace(l.Color))
                    .Select(l => l.Color).ToList();

                if (hasModules)
                {
                    selectedProperties.AddRange(article.Modules.SelectMany(module => module.Channels.Where(c => !string.IsNullOrWhiteSpace(c.Lamp.Color)).Select(channel => channel.Lamp.Color)));
                }

                return selectedProperties;
            })
            .OrderBy(x => x), StringComparer.OrdinalIgnoreCase);
}
