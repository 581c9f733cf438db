using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the UI input  <see cref="SelectedRange" /> for the numeric: Lamp Flux
/// </summary>
public class LampFluxFilter : IFilter
{
    private Range<double> _range;

    public LampFluxFilter(Range<double> selectedRange)
    {
        _range = selectedRange;
    }

    public bool IsMatch(Article article)
    {
        // A null range or a 0–0 range disables the filter.
        if (_range is null || _range is { Min: 0, Max: 0 })
            // No model has been selected => All models are matching
            return true;

        // One lamp inside the inclusive range is enough.
        if (article.Lamps.Exists(l => l.Flux >= _range.Min && l.Flux <= _range.Max))
            return true;

        if (article.Modules.Any())
        {
            var maximumLampFluxOfAllModules = GetMaxFluxOfModules(article);
            // The largest module total must lie inside the inclusive range.
            if (maximumLampFluxOfAllModules >= _range.Min && maximumLampFluxOfAllModules <= _range.Max)
                return true;
        }

        return false;
    }

    private static double GetMaxFluxOfModules(Article article)
    {
        // A module's flux is the sum over its channels, so lamps of 500 and 800 give 1300.
        return article.Modules.Select(m => m.Channels.Sum(c => c.Lamp.Flux)).Max();
    }
}
