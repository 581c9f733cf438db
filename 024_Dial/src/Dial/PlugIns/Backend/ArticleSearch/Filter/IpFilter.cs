using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter checks, if a specific IpRating of an article is the same as the selectedIp, e.g. "IP 65".
/// </summary>
public class IpFilter : IFilter
{
    private string _selectedIp;

    public IpFilter(string selectedIp)
    {
        _selectedIp = selectedIp;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedIp is null || string.IsNullOrWhiteSpace(_selectedIp) || _selectedIp.Equals("-"))
            // No model has been selected => All models are matching
            return true;

        // Exact, case-sensitive comparison with each protection value, so "IP 65" does not match
        // "IP65".
        return article.DCProtection.Select(dc => dc.Value).Contains(_selectedIp);
    }
}
