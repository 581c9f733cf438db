/*
 * Flattens the values of each article's LSLabel entries into a set of distinct strings, sorted
 * before insertion. The values are not checked for blanks.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class LabelQuery : IQuery<string>
{
  public HashSet<string> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<string>();

    foreach (var value in dataContext.SelectMany(a => a.LSLabel.Select(l => l.Value)).OrderBy(x => x))
    {
      result.Add(value);
    }

    return result;
  }
}
