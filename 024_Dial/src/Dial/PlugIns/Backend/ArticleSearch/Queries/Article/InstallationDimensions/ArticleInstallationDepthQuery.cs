/*
 * Collects distinct positive installation depths from the articles into a set. Articles whose
 * depth is zero or negative contribute nothing, and no diameter fallback applies here.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article.InstallationDimensions;

public sealed class ArticleInstallationDepthQuery : IQuery<double>
{
  public HashSet<double> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<double>();
    foreach (var value in dataContext.Where(a => a.InstallationDepth > 0)
               .Select(a => a.InstallationDepth))
    {
      result.Add(value);
    }

    return result;
  }
}
