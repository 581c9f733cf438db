/*
 * Builds the set of IK rating values found on the articles, ignoring blank ratings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class IkQuery : IQuery<string>
{
  public HashSet<string> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<string>();

    // Each rating is lower-cased and every "ik" is removed, so "IK08" becomes "08" and "ik10"
    // becomes "10".
    foreach (var value in dataContext.Where(article => !string.IsNullOrWhiteSpace(article.IkRating))
               .Select(article => article.IkRating.ToLower().Replace("ik", "")).OrderBy(x => x))
    {
      result.Add(value);
    }

    return result;
  }
}
