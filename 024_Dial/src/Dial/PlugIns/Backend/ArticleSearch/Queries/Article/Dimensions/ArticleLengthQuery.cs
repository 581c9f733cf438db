/*
 * Collects distinct length values from the articles, with a positive diameter taking the place of
 * the length. Articles with neither a positive length nor a positive diameter are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article.Dimensions;

public sealed class ArticleLengthQuery : IQuery<double>
{
  public HashSet<double> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<double>();
    foreach (var value in dataContext.Where(a => a.Length > 0 || a.Diameter > 0).Select(GetLengthOrDiameter))
    {
      result.Add(value);
    }

    return result;
  }

  /// <summary>
  /// Diameter wins when it is positive. Diameter 50 and length 120 give 50, while diameter 0 and
  /// length 120 give 120.
  /// </summary>
  private static double GetLengthOrDiameter(Dial.PlugInComponents.Model.Article article)
  {
    return article.Diameter > 0
      ? article.Diameter
      : article.Length;
  }
}
