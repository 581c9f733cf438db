/*
 * Plain row model for the result list; values already held as strings sit next to the ids and the
 * source article.
 */
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models.Enums;

namespace Dial.PlugIns.Models;

/// <summary>
/// One row of the result list: the article's values as display texts.
/// </summary>
public class ResultListArticle
{
    public string UpdateGuid { get; set; }
    public string DatabaseInternalName { get; set; }
    public int NodeId { get; set; }
    public string ArticleName { get; set; }
    public string ArticleNumber { get; set; }
    public int PictureId { get; set; }
    public int LdcId { get; set; }
    /// <summary>
    /// Power to Dimensions are held as strings, not numbers.
    /// </summary>
    public string Power { get; set; }
    public string LampPower { get; set; }
    public string Flux { get; set; }
    public string Cct { get; set; }
    public string Efficacy { get; set; }
    public string Dimensions { get; set; }
    public EmergencyLightingProperty EmergencyLightingProperty { get; set; }
    /// <summary>
    /// BaseArticle keeps the full article behind the row.
    /// </summary>
    public Article BaseArticle { get; set; }
}
