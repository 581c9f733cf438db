using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedLabels" /> in the UI.
/// </summary>
public class LabelFilter : IFilter
{
    private List<string> _selectedLabels;

    public LabelFilter(List<string> selectedLabels)
    {
        _selectedLabels = selectedLabels;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedLabels == null || !_selectedLabels.Any() ||
            _selectedLabels.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Unlike the other list filters, every selected label must be on the article, not just
        // one.
        return _selectedLabels.TrueForAll(x => article.LSLabel.Select(l => l.Value).Contains(x));
    }
}
