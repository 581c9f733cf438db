/*
 * Collects the names of all regions attached to the articles into a set of distinct strings,
 * sorted before insertion.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public sealed class RegionQuery : IQuery<string>
{
  public HashSet<string> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<string>();

    foreach (var value in dataContext.SelectMany(article => article.Regions.Select(region => region.Name)).OrderBy(x => x))
    {
      result.Add(value);
    }

    return result;
  }
}
