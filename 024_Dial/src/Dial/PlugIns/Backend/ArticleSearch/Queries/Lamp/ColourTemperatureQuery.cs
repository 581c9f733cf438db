/*
 * Turns colour temperature strings from lamps and module channel lamps into integers, then returns
 * the distinct values in ascending order. Blank strings are skipped before conversion.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;

public class ColourTemperatureQuery : IQuery<int>
{
    /// <summary>
    /// Returns 0 for blank input or for text that cannot be parsed. For example, "4000K" becomes
    /// 4000 and "3000k" becomes 3000.
    /// </summary>
    private static int ConvertToInt(string cct)
    {
        if (string.IsNullOrWhiteSpace(cct))
            return 0;

        // Only the letter k is removed, in either case. Any other non-numeric text still makes
        // parsing fail.
        if (cct.ToLower().Contains("k"))
            cct = cct.Replace("k", "").Replace("K", "");

        // The TryParse result is ignored, so when parsing fails ret keeps its default of 0.
        int.TryParse(cct, out var ret);

        return ret;
    }

    public HashSet<int> Fetch(IEnumerable<PlugInComponents.Model.Article> dataContext)
    {
        IOrderedEnumerable<int> values = dataContext.SelectMany(article =>
        {
            bool hasModules = article.Modules.Any();

            // A non-blank value that cannot be parsed still produces 0, and that 0 reaches the
            // set.
            List<int> cctValues = article.Lamps.Where(l => !string.IsNullOrWhiteSpace(l.ColorTemperature)).Select(lamp => ConvertToInt(lamp.ColorTemperature)).ToList();

            if (hasModules)
            {
                cctValues.AddRange(article.Modules.SelectMany(module => module.Channels.Where(c => !string.IsNullOrWhiteSpace(c.Lamp.ColorTemperature)).Select(channel => ConvertToInt(channel.Lamp.ColorTemperature))));
            }
            
            return cctValues;
        }).OrderBy(x => x);


        HashSet<int> result = [];
        foreach (int value in values) result.Add(value);

        return result;

    }
}
