using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedLightDistributions" /> in the UI.
/// </summary>
public class LightDistributionFilter : IFilter
{
    private List<string> _selectedLightDistributions;

    public LightDistributionFilter(List<string> selectedLightDistributions)
    {
        _selectedLightDistributions = selectedLightDistributions;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedLightDistributions == null || !_selectedLightDistributions.Any() ||
            _selectedLightDistributions.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Any overlap between the article's distributions and the selection matches. Comparison is
        // exact and case-sensitive.
        return article.DCLightDistribution.Select(dc => dc.Value).Intersect(_selectedLightDistributions).Any();
    }
}
