/*
 * Turns a plugin article into an article for result lists.
 */
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models;

namespace Dial.PlugIns.Backend.ResultList;

public interface IArticleToResultListArticleConverter
{
    ResultListArticle ConvertArticle(Article article);
}
