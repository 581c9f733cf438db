/*
 * Keeps articles where any lamp, direct or on a module channel, has a ColorIndex at or above the
 * selected minimum.
 */
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

public class CriFilter : IFilter
{
    private int _selectedMinCri;

    public CriFilter(
        int selectedMinCri)
    {
        _selectedMinCri = selectedMinCri;
    }

    public bool IsMatch(Article article)
    {
        if (article.Lamps.Exists(l => l.ColorIndex >= _selectedMinCri))
        {
            return true;
        }

        if (article.Modules.SelectMany(m => m.Channels).Any(c => c.Lamp.ColorIndex >= _selectedMinCri))
        {
            return true;
        }

        // There is no shortcut for an unset minimum, so an article with no lamps and no channels
        // is rejected at any minimum.
        return false;
    }
}
