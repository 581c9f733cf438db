/*
 * Maps a colour temperature string, optionally ending in one k or K, to a Warm, Neutral, Cold or
 * Unknown bucket.
 */
using System;
using Dial.PlugIns.Models.Enums;

namespace Dial.PlugIns.Backend.ArticleSearch;

internal static class LightColorDetector
{
    public static CalculatedLightColour GetLightColor(string colorTemperature)
    {
        if (!string.IsNullOrWhiteSpace(colorTemperature))
        {
            // Only one trailing letter is removed, and int.TryParse accepts surrounding spaces, so
            // "4000 K" parses as 4000 and gives Neutral.
            if (colorTemperature.EndsWith("k") || colorTemperature.EndsWith("K"))
            {
                colorTemperature = colorTemperature.Remove(colorTemperature.Length - 1);
            }
        }

        if (int.TryParse(colorTemperature, out int temperature))
        {
            if (temperature >= 500 && temperature <= 3300)
            {
                return CalculatedLightColour.Warm;
            }
            else if (temperature >= 3301 && temperature <= 5300)
            {
                return CalculatedLightColour.Neutral;
            }
            else if (temperature > 5300)
            {
                return CalculatedLightColour.Cold;
            }
        }
        // Null input, unparsable text and values below 500, such as 499 or negatives, all end
        // here.
        return CalculatedLightColour.Unknown;
    }




}
