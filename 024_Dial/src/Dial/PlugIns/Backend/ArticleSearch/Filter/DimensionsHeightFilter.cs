/*
 * Matches an article when its height, multiplied by 1000 and rounded to an integer, falls in the
 * selected range.
 */
using Dial.PlugIns.Models.Filter;
using Dial.PlugInComponents.Model;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class DimensionsHeightFilter : IFilter
{
    private Range _selectedRange;

    public DimensionsHeightFilter(
        Range selectedRange)
    {
        _selectedRange = selectedRange;
    }

    public bool IsMatch(Article article)
    {
        var rangeFilter = new RangeFilter(_selectedRange);
        // E.g. a height of 0.125 is compared as 125.
        return rangeFilter.IsMatch(Convert.ToInt32(article.Height * 1000));
    }
}
