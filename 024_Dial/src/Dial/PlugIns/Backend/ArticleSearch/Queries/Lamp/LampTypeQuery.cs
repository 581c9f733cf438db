/*
 * Lists the DCLampType strings of each article's lamps and, when modules exist, of every channel
 * lamp. Blank strings are left out. The strings are sorted and kept once each, using
 * case-sensitive equality.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;

public sealed class LampTypeQuery : IQuery<string>
{

    public HashSet<string> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        IOrderedEnumerable<string> values = dataContext.SelectMany(article =>
        {
            bool hasModules = article.Modules.Any();

            List<string> lampTypes = article.Lamps.Where(l=>!string.IsNullOrWhiteSpace(l.DCLampType)).Select(l => l.DCLampType).ToList();

            if(hasModules)
            {
                // Each channel adds its own lamp type. Nothing is aggregated per module.
                lampTypes.AddRange(article.Modules.SelectMany(module => module.Channels.Where(c => !string.IsNullOrWhiteSpace(c.Lamp.DCLampType)).Select(channel => channel.Lamp.DCLampType)));
            }

            return lampTypes;
        }).OrderBy(x => x);

        HashSet<string> result = [];
        foreach (string value in values) result.Add(value);

        return result;
    }
}
