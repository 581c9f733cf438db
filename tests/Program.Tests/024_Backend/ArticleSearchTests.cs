/*
 * Reads the sample catalogue's articles through SampleCatalogue, which loads the search table and
 * corrects them. It then checks free-text search, combined filtering with SearchCriteria, and the
 * option lists that the queries collect from the articles.
 */
using Dial.PlugIns.Backend.ArticleSearch;
using Dial.PlugIns.Backend.ArticleSearch.Filter;
using Dial.PlugIns.Backend.ArticleSearch.Queries.Article;
using Dial.PlugIns.Backend.ArticleSearch.Queries.Lamp;
using Dial.PlugIns.Models.Enums;
using Dial.PlugIns.Models.Filter;
using Xunit;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Program.Tests.Backend;

using Translations = Dial.PlugInComponents.Translations.Translations;

public class ArticleSearchTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a freshly read and corrected
    /// article list.
    /// </summary>
    private readonly List<Dial.PlugInComponents.Model.Article> _articles = SampleCatalogue.ReadArticles();

    [Fact]
    public void TextSearchMatchesNameNumberAndDescription()
    {
        var search = new TextSearch(SampleCatalogue.Logs, SampleCatalogue.Source);

        // A padded, upper-case query still finds the one matching article.
        Assert.Equal(["Downlight"], search.SearchByText(_articles, " RECESSED ").Select(a => a.Name));
        Assert.Equal(["Linear pendant"], search.SearchByText(_articles, "lp-2").Select(a => a.Name));
        // Text that matches no article gives an empty result, not null.
        Assert.Empty(search.SearchByText(_articles, "bollard"));
    }

    [Fact]
    public void FilterAppliesEveryCriterion()
    {
        var service = new FilterService(SampleCatalogue.Logs, SampleCatalogue.Source);

        // Criteria with nothing set keep all three sample articles.
        Assert.Equal(3, service.FilterArticles(_articles, new SearchCriteria()).Count);

        // Every criterion that is set must hold at the same time, and only one article passes them
        // all.
        var criteria = new SearchCriteria
        {
            Region = "Europe",
            Application = ["Office"],
            ColourTemperature = new Range { Min = 3500, Max = 6500 },
            LampPower = new Range<double> { Min = 10, Max = 50 },
        };
        Assert.Equal(["Linear pendant"], service.FilterArticles(_articles, criteria).Select(a => a.Name));

        // The emergency options as the option query names them select what the detector finds.
        var combined = new EmergencyLightingQuery().Fetch(_articles)
            .Single(o => o.Value == Translations.EmergencyLightingCombined).Key;
        // The option key taken from the query and a plain enum value can be combined in one list.
        var emergency = new SearchCriteria { EmergencyLightingProperties = [combined, EmergencyLightingProperty.EmergencyLightingOnly] };
        Assert.Equal(["Linear pendant", "Exit sign"], service.FilterArticles(_articles, emergency).Select(a => a.Name));

        var sizes = new SearchCriteria { Ik = "IK06", Length = new Range { Min = 250, Max = 400 }, CalculatedLightColour = [CalculatedLightColour.Cold] };
        Assert.Equal(["Exit sign"], service.FilterArticles(_articles, sizes).Select(a => a.Name));

        // A module's flux is the sum of its channels' lamps (1300 here), inside the range or not.
        var module = new Dial.PlugInComponents.Model.Article { Modules = [new() { Channels = [new() { Lamp = new() { Flux = 500 } }, new() { Lamp = new() { Flux = 800 } }] }] };
        Assert.True(new LampFluxFilter(new Range<double> { Min = 1000, Max = 1500 }).IsMatch(module));
        // The module's 1300 lm lies above this range's upper bound of 1000.
        Assert.False(new LampFluxFilter(new Range<double> { Min = 100, Max = 1000 }).IsMatch(module));
    }

    [Fact]
    public void OptionListsCollectTheArticlesValues()
    {
        Assert.Equal(["Asia", "Europe"], new RegionQuery().Fetch(_articles));
        Assert.Equal(["IP 20", "IP 44", "IP 65"], new IpQuery().Fetch(_articles));
        Assert.Equal([3000, 4000, 6500], new ColourTemperatureQuery().Fetch(_articles));
        Assert.Equal(["Downlights", "Linear"], new GroupNameQuery(1).Fetch(_articles));
        Assert.Equal(["Central battery", "Self-contained"], new EmergencyLightingPowerSupplyQuery().Fetch(_articles));
        Assert.Equal(3, new EmergencyLightingQuery().Fetch(_articles).Count);
        // Articles without a socket add the translated no-socket entry after the real socket
        // names.
        Assert.Equal(["G5", Translations.NoSocket], new SocketQuery().Fetch(_articles));
    }
}
