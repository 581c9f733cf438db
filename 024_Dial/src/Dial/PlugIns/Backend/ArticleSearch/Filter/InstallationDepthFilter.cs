using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the UI input  <see cref="SelectedRange" /> for the numeric: Installation Depth
/// </summary>
public class InstallationDepthFilter : IFilter
{
    private Range _range;

    public InstallationDepthFilter(Range selectedRange)
    {
        _range = selectedRange;
    }

    public bool IsMatch(Article article)
    {
        var rangeFilter = new RangeFilter(_range);
        // Depth is multiplied by 1000 and rounded to int, so 0.125 becomes 125. Range bounds must
        // use that scale.
        return rangeFilter.IsMatch(Convert.ToInt32(article.InstallationDepth * 1000.0));
    }
}
