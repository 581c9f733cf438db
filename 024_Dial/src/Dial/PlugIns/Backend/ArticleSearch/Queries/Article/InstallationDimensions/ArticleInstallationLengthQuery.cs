/*
 * Collects distinct installation length values, with a positive installation diameter replacing
 * the length. Articles with neither value positive are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article.InstallationDimensions;

public sealed class ArticleInstallationLengthQuery : IQuery<double>
{
  public HashSet<double> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<double>();
    foreach (var value in dataContext.Where(a => a.InstallationLength > 0 || a.InstallationDiameter > 0)
               .Select(GetInstallationLengthOrDiameter))
    {
      result.Add(value);
    }

    return result;
  }

  /// <summary>
  /// Diameter 60 and length 200 give 60, while diameter 0 and length 200 give 200.
  /// </summary>
  private static double GetInstallationLengthOrDiameter(Dial.PlugInComponents.Model.Article article)
  {
    return article.InstallationDiameter > 0 ? article.InstallationDiameter : article.InstallationLength;
  }
}
