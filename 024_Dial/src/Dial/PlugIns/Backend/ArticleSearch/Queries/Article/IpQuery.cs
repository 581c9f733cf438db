/*
 * Collects the distinct DCProtection values of the articles into a set.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class IpQuery : IQuery<string>
{
  public HashSet<string> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    // An article qualifies when at least one of its entries is non-blank. All of its entries are
    // then taken, including any blank ones.
    var protectionValues = dataContext
      .Where(article => article.DCProtection.Exists(x => !string.IsNullOrWhiteSpace(x.Value)))
      .SelectMany(article => article.DCProtection.Select(dc => dc.Value))
      .OrderBy(x => x);

    var result = new HashSet<string>();

    foreach (var value in protectionValues)
    {
      result.Add(value);
    }

    return result;
  }
}
