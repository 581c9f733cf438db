/*
 * Flattens every article's ProductTypeName strings into a set of distinct values, sorted before
 * insertion. Blank entries are kept.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class ProductTypeQuery : IQuery<string>
{
  public HashSet<string> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<string>();

    foreach (var value in dataContext.SelectMany(a => a.ProductTypeName).OrderBy(x => x))
    {
      result.Add(value);
    }
    return result;
  }
}
