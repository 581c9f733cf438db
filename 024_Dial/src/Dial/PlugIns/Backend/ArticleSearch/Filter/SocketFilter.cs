using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedSockets" /> in the UI.
/// </summary>
public class SocketFilter : IFilter
{
    private List<string> _selectedSockets;

    public SocketFilter(List<string> selectedSockets)
    {
        _selectedSockets = selectedSockets;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedSockets == null || !_selectedSockets.Any() || _selectedSockets.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Sockets come from lamps only, so an article without lamps never matches a non-empty
        // selection.
        return article.Lamps.Select(l => l.Socket).Intersect(_selectedSockets).Any();
    }
}
