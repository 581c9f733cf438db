/*
 * Collects distinct installation width values, with a positive installation diameter replacing the
 * width. Articles with neither value positive are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article.InstallationDimensions;

public sealed class ArticleInstallationWidthQuery : IQuery<double>
{
  public HashSet<double> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<double>();
    foreach (var value in dataContext.Where(a => a.InstallationWidth > 0 || a.InstallationDiameter > 0)
               .Select(GetInstallationWidthOrDiameter))
    {
      result.Add(value);
    }

    return result;
  }
  /// <summary>
  /// Diameter 60 and width 80 give 60, while diameter 0 and width 80 give 80.
  /// </summary>
  private static double GetInstallationWidthOrDiameter(Dial.PlugInComponents.Model.Article article)
  {
    return article.InstallationDiameter > 0 ? article.InstallationDiameter : article.InstallationWidth;
  }
}
