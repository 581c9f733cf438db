/*
 * Collects the distinct positive heights of the given articles into a set. Zero or negative
 * heights are dropped, and an empty input gives an empty set.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article.Dimensions;

public sealed class ArticleHeightQuery : IQuery<double>
{
  public HashSet<double> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<double>();
    foreach (var value in dataContext.Where(a => a.Height > 0).Select(a => a.Height))
    {
      result.Add(value);
    }

    return result;
  }
}
