/*
 * Keeps articles that share at least one emergency power supply string with the selection.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class EmergencyLightingPowerSupplyFilter : IFilter
{
    private List<string> _selectedPowerSupplies;
    
    public EmergencyLightingPowerSupplyFilter(List<string> selectedPowerSupplies)
    {
        _selectedPowerSupplies = selectedPowerSupplies;
    }

    public bool IsMatch(Article article)
    {
        // A null list, an empty list, or a list holding only null or empty strings counts as no
        // selection and passes every article.
        if (_selectedPowerSupplies == null
            || !_selectedPowerSupplies.Any()
            || _selectedPowerSupplies.TrueForAll(string.IsNullOrEmpty))
        {
            return true;
        }

        var emergencyPowerSupply = article.EmergencyPowerSupply;

        // Intersect uses default string equality, so case must match. E.g. article supplies A and
        // B with a selection of B match on B.
        return emergencyPowerSupply.Intersect(_selectedPowerSupplies).Any();
    }
}
