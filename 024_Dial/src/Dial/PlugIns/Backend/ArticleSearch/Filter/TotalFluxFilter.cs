using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the UI input  <see cref="SelectedRange" /> for the numeric: Total Flux
/// </summary>
public class TotalFluxFilter : IFilter
{
    private Range<double> _range;

    public TotalFluxFilter(Range<double> selectedRange)
    {
        _range = selectedRange;
    }
    
    public bool IsMatch(Article article)
    {
        var rangeFilter = new RangeFilter(_range);
        // A null range or a 0–0 range matches all. Bounds are inclusive, and a null bound is open.
        return rangeFilter.IsMatch(article.TotalFlux);
    }
}
