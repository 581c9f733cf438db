/*
 * Collects the MountingType of every mounting-type entry on each article into a set of distinct
 * strings, sorted before insertion.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class MountingTypesQuery : IQuery<string>
{
  public HashSet<string> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<string>();

    foreach (var value in dataContext.SelectMany(article => article.MountingTypes.Select(mt => mt.MountingType)).OrderBy(x => x))
    {
      result.Add(value);
    }

    return result;
  }
}
