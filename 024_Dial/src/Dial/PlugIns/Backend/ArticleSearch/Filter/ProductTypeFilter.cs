using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Filter;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the checkbox <see cref="SelectedProductTypes" /> in the UI.
/// </summary>
public class ProductTypeFilter : IFilter
{
    private List<string> _selectedProductTypes;

    public ProductTypeFilter(List<string> selectedProductTypes)
    {
        _selectedProductTypes = selectedProductTypes;
    }

    public bool IsMatch(Article article)
    {
        if (_selectedProductTypes == null || !_selectedProductTypes.Any() ||
            _selectedProductTypes.TrueForAll(string.IsNullOrEmpty))
            // No model has been selected => All models are matching
            return true;

        // Any overlap with the article's product type names matches. Comparison is exact and
        // case-sensitive.
        return article.ProductTypeName.Intersect(_selectedProductTypes).Any();
    }
}
