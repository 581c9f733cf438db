/*
 * Sorts each article into one of three emergency-lighting categories from the IsEmergency flags of
 * its Leos, then pairs the category with its translated label. Fetch runs RequestedValue and then
 * GetTranslatedValue for each article. The set collapses duplicate pairs, and since the key fixes
 * the label, the result holds one pair per category found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dial.PlugIns.Models.Enums;
using Dial.PlugInComponents.Model;
using Dial.PlugInComponents.Translations;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article
{
  public class EmergencyLightingQuery : IQuery<KeyValuePair<EmergencyLightingProperty, string>>
  {
    /// <summary>
    /// Maps a category to its translated label. Any value outside the three handled cases throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public KeyValuePair<EmergencyLightingProperty, string> GetTranslatedValue(EmergencyLightingProperty key)
    {

      string value;
      switch (key)
      {

        case EmergencyLightingProperty.EmergencyLightingOnly:
          value = Translations.EmergencyLightingOnly;
          break;
        case EmergencyLightingProperty.NoEmergencyLighting:
          value = Translations.NoEmergencyLighting;
          break;
        case EmergencyLightingProperty.EmergencyLightingCombined:
          value = Translations.EmergencyLightingCombined;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(key), key, null);
      }

      return new KeyValuePair<EmergencyLightingProperty, string>(key, value);
    }


    /// <summary>
    /// An article without Leos counts as NoEmergencyLighting, the same as one whose flags are all
    /// false.
    /// </summary>
    private static EmergencyLightingProperty RequestedValue(Dial.PlugInComponents.Model.Article article)
    {
      // The flags are materialised into a List so that Any and both TrueForAll checks read the
      // same snapshot.
      var isEmergencyLeo = article.Leos.Select(l => l.IsEmergency).ToList();
      if (isEmergencyLeo.Any())
      {
        if (isEmergencyLeo.TrueForAll(e => e == true))
        {
          return EmergencyLightingProperty.EmergencyLightingOnly;
        }

        if (isEmergencyLeo.TrueForAll(e => e == false))
        {
          return EmergencyLightingProperty.NoEmergencyLighting;

        }

        // Reached only with a mix of flags: for example, flags true and false yield
        // EmergencyLightingCombined.
        return EmergencyLightingProperty.EmergencyLightingCombined;

      }
      return EmergencyLightingProperty.NoEmergencyLighting;
    }

    public HashSet<KeyValuePair<EmergencyLightingProperty, string>> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
    {
      var result = new HashSet<KeyValuePair<EmergencyLightingProperty, string>>();

      // Pairs are ordered by translated label before they are added, which depends on the current
      // translation strings.
      var translated = dataContext.Select(a =>
      {
        var requestedValue = RequestedValue(a);
        return GetTranslatedValue(requestedValue);
      }).OrderBy(x => x.Value);

      foreach (var value in translated)
      {
        result.Add(value);
      }
      return result;
    }
  }
}
