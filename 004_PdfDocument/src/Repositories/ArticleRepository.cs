/*
 * Wraps the serialized article as the only element of a "root" array in a JSON object; the leading
 * tab is only whitespace.
 */
using Dial.PlugInComponents;
using Dial.PlugInComponents.Translations;
using PdfDocument.Model;
using Newtonsoft.Json;

namespace PdfDocument.Repositories
{
    internal class ArticleRepository
    {
        public string GetArticleJson(PdfArticle article)
        {
            var jsonStart = "{\t\"root\" : [";
            var jsonEnd = "]}";

            return $"{jsonStart}{JsonConvert.SerializeObject(article, Formatting.Indented)}{jsonEnd}";
        }
    }
}
