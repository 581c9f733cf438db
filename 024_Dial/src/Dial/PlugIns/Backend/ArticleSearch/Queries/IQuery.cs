namespace Dial.PlugIns.Backend.ArticleSearch.Queries;

/// <summary>
/// Collects the options one filter offers from the given articles.
/// </summary>
public interface IQuery<T>
{
    HashSet<T> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext);
}
