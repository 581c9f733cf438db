using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter checks, if a the IkRating of an article is larger than the selectedIk, e.g. "≥ IK 05"
/// </summary>
public class IkFilter : IFilter
{
    private string _selectedIk;

    public IkFilter(string selectedIk)
    {
        _selectedIk = selectedIk;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedIk is null || string.IsNullOrWhiteSpace(_selectedIk) || _selectedIk.Equals("-"))
            // No model has been selected => All models are matching
            return true;

        // Strips "ik" in any case and trims, so "IK 05" becomes 5. A selection that is still not
        // numeric makes Convert.ToInt32 throw.
        var selectedIkValue = Convert.ToInt32(_selectedIk.ToLower().Replace("ik", "").Trim());
        // An empty or unparsable article rating never matches. The comparison is numeric, so "IK
        // 10" passes "≥ IK 05".
        return
            !string.IsNullOrEmpty(article.IkRating) &&
            int.TryParse(article.IkRating.ToLower().Replace("ik", "").Trim(), out var ikNumber) &&
            ikNumber >= selectedIkValue;
    }
}
