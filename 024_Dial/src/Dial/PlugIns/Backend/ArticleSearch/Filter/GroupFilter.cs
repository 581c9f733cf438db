using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedGroups" /> in the UI.
/// </summary>
public class GroupFilter : IFilter
{
    private readonly string _group;
    private List<string> _selectedGroups;

    public GroupFilter(List<string> selectedGroups, int groupNumber)
    {
        _selectedGroups = selectedGroups;
        // The key into article.Groups is "Group" plus the number, so groupNumber 3 reads "Group3".
        _group = $"Group{groupNumber}";
    }

    public bool IsMatch(Article article)
    {
        if (_selectedGroups == null || !_selectedGroups.Any() ||
            _selectedGroups.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Any shared name between the group's elements and the selection is a match. A missing
        // group key or an empty element list never matches.
        return article.Groups.ContainsKey(_group) &&
               article.Groups[_group].Elements.Any() &&
               article.Groups[_group].Elements.Select(e => e.Value.Name).Intersect(_selectedGroups).Any();
    }
}
