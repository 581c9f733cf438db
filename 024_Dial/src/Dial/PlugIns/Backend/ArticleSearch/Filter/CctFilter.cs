/*
 * Keeps articles that have at least one lamp with a colour temperature in the selected range. A
 * lamp counts whether it is fitted directly or sits on a module channel. A selected range that
 * exactly covers every value in the searched list is treated as no restriction.
 */
using Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;
using Dial.PlugIns.Models.Filter;
using Dial.PlugInComponents.Model;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class CctFilter : IFilter
{
    private readonly Range _selectedRange;
    private readonly int _cctMin;
    private readonly int _cctMax;

    public CctFilter(
        Range selectedRange,
        List<Article> articles)
    {
        _selectedRange = selectedRange;
        // The span is taken once, over the whole input list. If the query returns no values,
        // _cctMin and _cctMax both stay 0.
        var cctValues = new ColourTemperatureQuery().Fetch(articles);
        if (cctValues.Any())
        {
            _cctMin = cctValues.Min();
            _cctMax = cctValues.Max();
        }
    }

    public bool IsMatch(Article article)
    {
        // A null range, or one equal to that span, passes every article, even one with no numeric
        // colour temperature. E.g. with values from 2700 to 6500, a selection of 2700–6500 lets
        // all articles through.
        if (_selectedRange is null
            || (_selectedRange.Min == _cctMin
                && _selectedRange.Max == _cctMax))
        {
            return true;
        }
        var lampRangeFilter = new RangeFilter(_selectedRange);
        // Colour temperature strings that are not integers are skipped, so Convert.ToInt32 never
        // sees them.
        if (article.Lamps
            .Where(l => int.TryParse(l.ColorTemperature, out _))
            .Select(l => Convert.ToInt32(l.ColorTemperature)).Any(x => lampRangeFilter.IsMatch(x)))
        {
            return true;
        }

        if (article.Modules.SelectMany(m => m.Channels
                .Where(c => int.TryParse(c.Lamp.ColorTemperature, out _))
                .Select(c => Convert.ToInt32(c.Lamp.ColorTemperature)))
            .Any(x => lampRangeFilter.IsMatch(x)))
        {
            return true;
        }

        return false;
    }
}
