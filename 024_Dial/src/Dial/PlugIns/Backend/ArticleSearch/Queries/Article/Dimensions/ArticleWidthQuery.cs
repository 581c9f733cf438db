/*
 * Collects distinct width values from the articles, with a positive diameter taking the place of
 * the width. Articles with neither a positive width nor a positive diameter are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article.Dimensions;

public sealed class ArticleWidthQuery : IQuery<double>
{
  public HashSet<double> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<double>();
    foreach (var value in dataContext.Where(a => a.Width > 0 || a.Diameter > 0).Select(GetWidthOrDiameter))
    {
      result.Add(value);
    }

    return result;
  }
  /// <summary>
  /// Diameter wins when it is positive. Diameter 40 and width 90 give 40, while diameter 0 and
  /// width 90 give 90.
  /// </summary>
  private static double GetWidthOrDiameter(Dial.PlugInComponents.Model.Article article)
  {
      return article.Diameter > 0
        ? article.Diameter
        : article.Width;
  }
}
