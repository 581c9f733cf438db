/*
 * Matches an article when any of its application values equals one of the selected strings. A null
 * or empty selection, or one made only of null or empty strings, matches every article.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class ApplicationFilter(List<string> selectedApplications) : IFilter
{
  public bool IsMatch(Dial.PlugInComponents.Model.Article article)
  {
    if (selectedApplications == null || !selectedApplications.Any() ||
        selectedApplications.TrueForAll(string.IsNullOrEmpty))
    {
      return true;
    }

    // Intersect uses default string equality, so matching is exact and case-sensitive.
    return article.Application.Select(a => a.Value).Intersect(selectedApplications).Any();
  }
}
