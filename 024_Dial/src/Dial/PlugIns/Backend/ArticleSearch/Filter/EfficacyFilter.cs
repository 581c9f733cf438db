/*
 * Matches an article when its flux divided by its power falls within the selected range.
 */
using Dial.PlugIns.Models.Filter;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class EfficacyFilter : IFilter
{
    private Range<double> _selectedRange;

    public EfficacyFilter(
        Range<double> selectedRange)
    {
        _selectedRange = selectedRange;
    }

    public bool IsMatch(Article article)
    {
        // Articles with a zero flux or a zero power are rejected whatever the range, so no zero
        // divisor is used. E.g. Flux 3000 and Power 25 give 120.
        if (article.Flux == 0 || article.Power == 0)
        {
            return false;
        }
        var rangeFilter = new RangeFilter(_selectedRange);
        return rangeFilter.IsMatch(article.Flux / article.Power);
    }
}
