/*
 * Lists the names of all elements in one numbered group across the given articles. The group is
 * looked up in each article's Groups dictionary under a key built from the constructor's number,
 * and duplicate names collapse in the returned set.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article;

public class GroupNameQuery (int groupNumber) : IQuery<string>
{
  /// <summary>
  /// For example, groupNumber 3 gives the key "Group3".
  /// </summary>
  private readonly string _groupIdentifyer = $"Group{groupNumber}";

  /// <summary>
  /// Articles without the group are skipped, and if none has it, an empty sequence comes back.
  /// Elements are ordered by SortNo, then Name, before their names are taken.
  /// </summary>
  private IEnumerable<string> GetGroupElements(List<Dial.PlugInComponents.Model.Article> articles)
  {
    if (articles.Exists(a => a.Groups.ContainsKey(_groupIdentifyer)))
    {
      return articles.Where(a => a.Groups.ContainsKey(_groupIdentifyer))
                     .SelectMany(a => a.Groups[_groupIdentifyer].Elements.Values)
                     .OrderBy(x => x.SortNo)
                     .ThenBy(x => x.Name)
                     .Select(e => e.Name);
    }

    return [];
  }


  public HashSet<string> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
  {
    var result = new HashSet<string>();
    // Materialised so that GetGroupElements can call Exists and then enumerate again without
    // re-running the source sequence.
    var allArticles = dataContext.ToList();

    foreach (var value in GetGroupElements(allArticles))
    {
      result.Add(value);
    }

    return result;
  }
}
