using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the UI input  <see cref="SelectedRange" /> for the numeric: Installation length
/// </summary>
public class InstallationLengthFilter : IFilter
{
    private Range _range;

    public InstallationLengthFilter(Range selectedRange)
    {
        _range = selectedRange;
    }

    public bool IsMatch(Article article)
    {
        var rangeFilter = new RangeFilter(_range);
        // Any positive diameter replaces the length, so round articles are filtered by their
        // diameter.
        var installationLengthValue = article.InstallationDiameter > 0
            ? article.InstallationDiameter // Round
            : article.InstallationLength; // Square
        // Multiplied by 1000 and rounded to int, so 0.6 becomes 600. Bounds use that scale.
        return rangeFilter.IsMatch(Convert.ToInt32(installationLengthValue * 1000.0));
    }
}
