/*
 * Classifies an article by its LEOs' IsEmergency flags: all flagged gives OnlyEmergency, some
 * flagged gives PartlyEmergency, none flagged gives NoEmergency.
 */
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Enums;

namespace Dial.PlugIns.Backend.ArticleSearch;

internal static class EmergencyLightingPropertyDetector
{
    public static EmergencyLightingProperty GetEmergencyLightingProperty(Article article)
    {
        // An article with no LEOs counts as NoEmergency, as in EmergencyLightingQuery.
        if (article.Leos.Any() && article.Leos.TrueForAll(l => l.IsEmergency))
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
