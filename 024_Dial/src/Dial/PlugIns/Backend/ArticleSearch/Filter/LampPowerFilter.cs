using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the UI input  <see cref="SelectedRange" /> for the numeric: Lamp Power
/// </summary>
public class LampPowerFilter : IFilter
{
    private Range<double> _range;

    public LampPowerFilter(Range<double> selectedRange)
    {
        _range = selectedRange;
    }

    public bool IsMatch(Article article)
    {
        // A null range or a 0–0 range makes every value match.
        var rangeFilter = new RangeFilter(_range);

        if (article.Lamps.Exists(l => rangeFilter.IsMatch(l.Power)))
            return true;

        // Modules are compared by TotalLoad, not by the power of their individual lamps.
        if (article.Modules.Exists(m => rangeFilter.IsMatch(m.TotalLoad)))
            return true;

        return false;
    }
}
