using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedShapes" /> in the UI.
/// </summary>
public class ShapeFilter : IFilter
{
    private List<string> _selectedShapes;

    public ShapeFilter(List<string> selectedShapes)
    {
        _selectedShapes = selectedShapes;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedShapes == null || !_selectedShapes.Any() ||
            _selectedShapes.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Any shared value between the article's shapes and the selection matches. Comparison is
        // exact and case-sensitive.
        return article.DCShape.Select(s => s.Value).Intersect(_selectedShapes).Any();
    }
}
