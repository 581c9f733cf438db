using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedMountingTypes" /> in the UI.
/// </summary>
public class MountingTypeFilter : IFilter
{
    private List<string> _selectedMountingTypes;

    public MountingTypeFilter(List<string> selectedMountingTypes)
    {
        _selectedMountingTypes = selectedMountingTypes;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedMountingTypes == null || !_selectedMountingTypes.Any() ||
            _selectedMountingTypes.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Any overlap with the article's mounting types matches. An article without mounting types
        // never matches a non-empty selection.
        return article.MountingTypes.Select(m => m.MountingType).Intersect(_selectedMountingTypes).Any();
    }
}
