using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedLumDistTypes" /> in the UI.
/// </summary>
public class LumDistTypeFilter : IFilter
{
    private List<string> _selectedLumDistTypes;

    public LumDistTypeFilter(List<string> selectedLumDistTypes)
    {
        _selectedLumDistTypes = selectedLumDistTypes;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedLumDistTypes == null || !_selectedLumDistTypes.Any() ||
            _selectedLumDistTypes.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Any overlap with the article's distribution types matches. Comparison is exact and
        // case-sensitive.
        return article.LumDistType.Intersect(_selectedLumDistTypes).Any();
    }
}
