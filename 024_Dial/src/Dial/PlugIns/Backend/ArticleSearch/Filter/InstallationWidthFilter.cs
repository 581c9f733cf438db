using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the UI input  <see cref="SelectedRange" /> for the numeric: Installation Width
/// </summary>
public class InstallationWidthFilter : IFilter
{
    private Range _range;

    public InstallationWidthFilter(Range selectedRange)
    {
        _range = selectedRange;
    }

    public bool IsMatch(Article article)
    {
        var rangeFilter = new RangeFilter(_range);
        // Any positive diameter replaces the width, so round articles are filtered by their
        // diameter.
        var installationWidthValue = article.InstallationDiameter > 0
            ? article.InstallationDiameter // Round
            : article.InstallationWidth; // Square
        // Multiplied by 1000 and rounded to int, so 0.6 becomes 600. Bounds use that scale.
        return rangeFilter.IsMatch(Convert.ToInt32(installationWidthValue * 1000.0));
    }
}
