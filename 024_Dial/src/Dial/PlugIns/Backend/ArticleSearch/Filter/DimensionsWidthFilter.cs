/*
 * Matches on width multiplied by 1000 and rounded, with a positive diameter taking the place of
 * the width, as in the length filter.
 */
using Dial.PlugIns.Models.Filter;
using Dial.PlugInComponents.Model;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class DimensionsWidthFilter : IFilter
{
    private Range _selectedRange;

    public DimensionsWidthFilter(
        Range selectedRange)
    {
        _selectedRange = selectedRange;
    }

    public bool IsMatch(Article article)
    {
        var rangeFilter = new RangeFilter(_selectedRange);
        // E.g. Diameter 0 with Width 0.45 compares 450. Any positive diameter hides the width
        // entirely.
        var calculated = article.Diameter > 0 ? article.Diameter : article.Width;
        return rangeFilter.IsMatch(Convert.ToInt32(calculated * 1000));
    }
}
