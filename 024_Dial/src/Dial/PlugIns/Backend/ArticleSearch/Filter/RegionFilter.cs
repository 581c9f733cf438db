using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the autocomplete and textbox <see cref="SelectedRegion" /> in the UI.
/// </summary>
public class RegionFilter : IFilter
{
    private string _selectedRegion;

    public RegionFilter(string selectedRegion)
    {
        _selectedRegion = selectedRegion;
    }

    public bool IsMatch(Article article)
    {
        // Only null or empty disables the filter. Whitespace or "-" is compared as a region name.
        if (string.IsNullOrEmpty(_selectedRegion))
            // No model has been selected => All models are matching
            return true;

        // Exact, case-sensitive match on the region name.
        return article.Regions.Select(r => r.Name).Contains(_selectedRegion);
    }
}
