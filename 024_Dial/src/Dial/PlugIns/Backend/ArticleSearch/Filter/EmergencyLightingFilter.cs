/*
 * Keeps articles whose emergency lighting property, as derived by
 * EmergencyLightingPropertyDetector, is one of the selected options.
 */
using Dial.PlugIns.Models.Enums;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class EmergencyLightingFilter : IFilter
{
    private List<EmergencyLightingProperty> _selectedEmergencyLightingOptions;
    
    public EmergencyLightingFilter(List<EmergencyLightingProperty> selectedEmergencyLightingOptions)
    {
        _selectedEmergencyLightingOptions = selectedEmergencyLightingOptions;
    }

    public bool IsMatch(Article article)
    {
        // A null or empty selection means no restriction and passes every article.
        if (_selectedEmergencyLightingOptions == null
            || !_selectedEmergencyLightingOptions.Any())
        {
            return true;
        }

        // Each article yields a single property value, and it matches if that value appears
        // anywhere in the selected list.
        return _selectedEmergencyLightingOptions.Contains(EmergencyLightingPropertyDetector.GetEmergencyLightingProperty(article));
    }
}
