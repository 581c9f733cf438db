/*
 * Gathers every emergency power supply string across all articles into a set of distinct values.
 */
using System.Collections.Generic;
using System.Linq;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ArticleSearch.Queries.Article
{
  public class EmergencyLightingPowerSupplyQuery : IQuery<string>
  {
    public HashSet<string> Fetch(IEnumerable<Dial.PlugInComponents.Model.Article> dataContext)
    {
      var result = new HashSet<string>();

      // Values are sorted before insertion, but HashSet itself makes no promise about enumeration
      // order.
      foreach (var value in dataContext.SelectMany(a => a.EmergencyPowerSupply).OrderBy(x => x))
      {
        result.Add(value);
      }
      return result;
    }
  }
}
