namespace Dial.PlugIns.Models.Enums;

/// <summary>
/// The article field a result list is sorted by; None sorts by name.
/// </summary>
public enum SortValue
{
    None,
    ArticleNumber,
    Power,
    Flux,
    CCT,
    Efficiency,
    SortNum
}
