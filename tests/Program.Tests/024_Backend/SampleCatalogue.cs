using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugInComponents;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Backend.DataCorrection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Program.Tests.Backend;

/// <summary>
/// The sample data under Data/ and the articles read from it as the catalogue app does.
/// </summary>
internal static class SampleCatalogue
{
    public static ILoggerFactory Logs => NullLoggerFactory.Instance;

    public static InstrumentationSource Source { get; } = new("", "", "");

    public static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "024_Backend", "Data", name);

    /// <summary>
    /// Reads a search table and corrects the articles, as the app's DatabaseAccess does.
    /// </summary>
    public static List<Article> ReadArticles(string searchTablePath)
    {
        var generator = new ArticleStructureGenerator(searchTablePath);
        List<Article> articles = null;
        generator.StructureCreated += () => articles = generator.Articles.Values.OrderBy(a => a.NodeId).ToList();
        generator.OnError += exception => throw exception;
        generator.ReadArticles(true);
        new DataCorrector(Logs, Source).CorrectArticleInfos(articles);
        return articles;
    }

    public static List<Article> ReadArticles() => ReadArticles(DataFile("SearchTable.xml"));
}
