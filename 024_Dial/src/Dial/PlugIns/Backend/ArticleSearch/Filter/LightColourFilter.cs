using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter checks, if a specific LampColour, ModulColour of an article is the same as the selectedLightColour, e.g. "WW".
/// </summary>
public class LightColourFilter : IFilter
{
    private string _selectedLightColour;

    public LightColourFilter(string selectedLightColour)
    {
        _selectedLightColour = selectedLightColour;
    }

    public bool IsMatch(Article article)
    {
        // A null article counts as a match, the same as an empty selection.
        if (_selectedLightColour is null 
            || string.IsNullOrWhiteSpace(_selectedLightColour) 
            || _selectedLightColour.Equals("-")
            || article is null)
            // No model has been selected => All models are matching
            return true;

        // A null or empty list, or one with any null element, skips the whole check, so a single
        // null lamp disables lamp matching.
        if (IsListValid(article.Lamps))
        {
            // If there is at least one lamp with the selected light colour, return true.
            if (article.Lamps.Select(GetLampColor).Contains(_selectedLightColour.ToLower()))
                return true;
        }

        if (IsListValid(article.Modules))
        {
            // If there is at least one module with at least one channel, meaning the module's 
            // lamps are available and there is at least one color, return true.
            if (article.Modules.SelectMany(m => m.Channels.Select(c => GetLampColor(c.Lamp)))
                .Contains(_selectedLightColour.ToLower()))
                return true;
        }

        return false;
    }

    private static bool IsListValid<T>(List<T> list)
    {
        return list is not null && list.Any() && list.TrueForAll(e => e is not null);
    }

    /// <summary>
    /// Both sides are lower-cased, so "WW" matches "ww". A missing colour maps to empty, which a
    /// blank selection never reaches because it returns early.
    /// </summary>
    private static string GetLampColor(Lamp lamp)
    {
        // A lamp may have a color that equals string.Empty, hence the extra check.
        return lamp is not null && !string.IsNullOrEmpty(lamp.Color) ? lamp.Color.ToLower() : string.Empty;
    }
}
