/*
 * Keeps an article only when its TemperatureTo reaches the highest selected temperature: with
 * selections 25 and 35, an article rated up to 30 fails. An empty or null selection matches all.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class AmbientTemperatureMaxFilter(List<double> selectedTemperatures) : IFilter
{
  public bool IsMatch(Dial.PlugInComponents.Model.Article article)
  {
    if (selectedTemperatures == null || !selectedTemperatures.Any())
    {
      return true;
    }

    return article.TemperatureTo >= selectedTemperatures.Max();
  }
}
