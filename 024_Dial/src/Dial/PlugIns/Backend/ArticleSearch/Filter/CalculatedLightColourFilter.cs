/*
 * Matches an article when a light colour derived from some lamp's colour temperature is among the
 * selected colours. The article's own lamps are checked first, then the lamps inside its modules'
 * channels. A null or empty selection matches all.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugIns.Models.Enums;
using Dial.PlugInComponents.Model;
using Module = Dial.PlugInComponents.Model.Module;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class CalculatedLightColourFilter(List<CalculatedLightColour> selectedLightColors) : IFilter
{
  public bool IsMatch(Dial.PlugInComponents.Model.Article article)
  {
    if (selectedLightColors == null || !selectedLightColors.Any())
    {
      return true;
    }

    // Direct lamps are tried first, so the module scan runs only when none of them matched.
    var lampColors = article.Lamps.Select(lamp => LightColorDetector.GetLightColor(lamp.ColorTemperature)).Intersect(selectedLightColors);
    if (lampColors.Any()) {
      return true;
    }

    // Flattens every channel of every module into one sequence of derived colours.
    var moduleColors = article.Modules.SelectMany(m => m.Channels.Select(l => LightColorDetector.GetLightColor(l.Lamp.ColorTemperature))).Intersect(selectedLightColors);
    return moduleColors.Any();

  }
} 
