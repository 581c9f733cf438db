/*
 * Collects the non-blank Socket strings of each article's lamps and, when modules exist, of every
 * channel lamp. The strings are sorted and each distinct value is kept once, using case-sensitive
 * equality.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;

public class SocketQuery : IQuery<string>
{
    public HashSet<string> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        IOrderedEnumerable<string> sockets = dataContext.SelectMany(article =>
        {
            bool hasModules = article.Modules.Any();
            List<string> sockets = article.Lamps.Where(l => !string.IsNullOrWhiteSpace(l.Socket)).Select(l => l.Socket).ToList();

            if (hasModules)
            {
                // Each module channel adds its lamp's socket separately, so the same socket on
                // many channels still produces only one set entry.
                sockets.AddRange(article.Modules.SelectMany(module => module.Channels.Where(c => !string.IsNullOrWhiteSpace(c.Lamp.Socket)).Select(channel => channel.Lamp.Socket)));
            }

            return sockets;
        }).OrderBy(x => x);

        HashSet<string> result = [];
        foreach (string socket in sockets)
            result.Add(socket);

        return result ;
    }
}
