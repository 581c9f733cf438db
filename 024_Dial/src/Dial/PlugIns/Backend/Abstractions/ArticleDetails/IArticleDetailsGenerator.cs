using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models;

namespace Dial.PlugIns.Backend.Abstractions.ArticleDetails;

/// <summary>
/// Builds the details panel of an article: display label to display value.
/// </summary>
public interface IArticleDetailsGenerator
{
    Dictionary<string, string> GetArticleDetails(Article article, LocalizedConfiguration config);

    /// <summary>
    /// The colour temperature text of an article, without unit.
    /// </summary>
    string GetCct(Article article);
}
