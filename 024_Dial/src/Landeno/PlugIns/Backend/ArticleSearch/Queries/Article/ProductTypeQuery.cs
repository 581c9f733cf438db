using System.Collections.Generic;
using System.Linq;
using Landeno.PlugInComponents.Model;

namespace Landeno.PlugIns.Backend.ArticleSearch.Queries.Article;

public class ProductTypeQuery : IQuery<string>
{
  public HashSet<string> Fetch(IEnumerable<Landeno.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<string>();

    // Flattens all product type names of all articles, and a name shared by several articles
    // appears once.
    foreach (var value in dataContext.SelectMany(a => a.ProductTypeName).OrderBy(x => x))
    {
      result.Add(value);
    }
    return result;
  }
}
