using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Enums;

namespace Dial.PlugIns.Backend.ArticleSearch;

internal static class EmergencyLightingPropertyDetector
{
    public static EmergencyLightingProperty GetEmergencyLightingProperty(Article article)
    {
        // An article with no LEOs counts as OnlyEmergency, since TrueForAll is true for an empty
        // list.
        if (article.Leos.TrueForAll(l => l.IsEmergency))
        {
            return EmergencyLightingProperty.OnlyEmergency;
        }

        if (article.Leos.Exists(l => l.IsEmergency))
        {
            return EmergencyLightingProperty.PartlyEmergency;
        }

        return EmergencyLightingProperty.NoEmergency;

    }
}
