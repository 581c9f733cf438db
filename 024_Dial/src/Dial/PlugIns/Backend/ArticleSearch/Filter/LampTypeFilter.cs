using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedLampTypes" /> in the UI.
/// </summary>
public class LampTypeFilter : IFilter
{
    private List<string> _selectedLampTypes;

    public LampTypeFilter(List<string> selectedLampTypes)
    {
        _selectedLampTypes = selectedLampTypes;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedLampTypes == null || !_selectedLampTypes.Any() || _selectedLampTypes.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Any overlap matches. An article without lamps never matches a non-empty selection.
        // Comparison is exact and case-sensitive.
        return article.Lamps.Select(l => l.DCLampType).Intersect(_selectedLampTypes).Any();
    }
}
