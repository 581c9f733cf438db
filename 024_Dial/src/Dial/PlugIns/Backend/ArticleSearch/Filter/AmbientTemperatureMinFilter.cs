/*
 * Keeps an article only when its TemperatureFrom is at or below the lowest selected temperature:
 * with selections -20 and 0, an article starting at -10 fails. An empty or null selection matches
 * all.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class AmbientTemperatureMinFilter(List<double> selectedTemperatures) : IFilter
{
  public bool IsMatch(Dial.PlugInComponents.Model.Article article)
  {
    if (selectedTemperatures == null || !selectedTemperatures.Any())
    {
      return true;
    }

    return article.TemperatureFrom <= selectedTemperatures.Min();
  }
}
