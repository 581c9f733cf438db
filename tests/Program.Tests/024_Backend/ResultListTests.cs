/*
 * Covers what the result list shows. ArticleSorter orders articles by each entry of
 * ArticleSortOrder, and the converter turns an article into a result row of formatted texts with
 * unit suffixes. ArticleDetailsGenerator builds a details dictionary keyed by translated labels
 * and by the configured group display names. The details test first localizes the sample
 * configuration for 2057, so the group label Families is available as a key.
 */
using System.Globalization;
using Dial.PlugIns.Backend.ArticleDetails;
using Dial.PlugIns.Backend.Configuration;
using Dial.PlugIns.Backend.ResultList;
using Dial.PlugIns.Models.Enums;
using Xunit;

namespace Program.Tests.Backend;

using Translations = Dial.PlugInComponents.Translations.Translations;

public class ResultListTests
{
    private readonly List<Dial.PlugInComponents.Model.Article> _articles = SampleCatalogue.ReadArticles();

    [Fact]
    public void ArticlesAreSortedByTheOfferedSortOrders()
    {
        var sorter = new ArticleSorter(SampleCatalogue.Logs, SampleCatalogue.Source);
        // SortOrder is a list of offered choices, each pairing a SortValue with a direction; the
        // power choices are picked out by value and then by ASC or DESC.
        var sortOrder = new ArticleSortOrder().SortOrder;
        var byPower = sortOrder.Where(s => s.SortValue == SortValue.Power).ToList();

        // Ascending power puts the exit sign first and the pendant last, and the descending choice
        // gives exactly the reverse.
        Assert.Equal(["Exit sign", "Downlight", "Linear pendant"],
            sorter.SortArticles(_articles, byPower.Single(s => s.Order == SortOrder.ASC)).Select(a => a.Name));
        Assert.Equal(["Linear pendant", "Downlight", "Exit sign"],
            sorter.SortArticles(_articles, byPower.Single(s => s.Order == SortOrder.DESC)).Select(a => a.Name));
        // The first choice is the catalogue's own order, highest SortNo first.
        Assert.Equal(["Downlight", "Exit sign", "Linear pendant"], sorter.SortArticles(_articles, sortOrder[0]).Select(a => a.Name));
    }

    [Fact]
    public void ResultRowsAndDetailsShowTheArticlesValues()
    {
        // Numbers are formatted with the current culture, so it is fixed to the invariant culture
        // to get 83.3 with a point as the decimal separator.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var converter = new ArticleToResultListArticleConverter(SampleCatalogue.Logs, SampleCatalogue.Source);

        var row = converter.ConvertArticle(_articles[0]);
        // The row carries the database, node id and article number that identify the article
        // again.
        Assert.Equal(("Indoor", 10, "DL-100"), (row.DatabaseInternalName, row.NodeId, row.ArticleNumber));
        Assert.Equal($"12 {Translations.WattsUnit}", row.Power);
        Assert.Equal($"1000 {Translations.LuminousFluxUnit}", row.Flux);
        Assert.Equal($"3000 {Translations.KelvinUnit}", row.Cct);
        // Efficacy is flux over power: 1000 / 12 = 83.33, shown with one decimal as 83.3.
        Assert.Equal($"83.3 {Translations.LumenPerWattsUnit}", row.Efficacy);
        Assert.Equal($"200x200x100 {Translations.MillimeterUnit}", row.Dimensions);
        Assert.Equal(EmergencyLightingProperty.NoEmergencyLighting, row.EmergencyLightingProperty);
        // The exit sign's size came from its data item text.
        Assert.Equal($"300x150x50 {Translations.MillimeterUnit}", converter.ConvertArticle(_articles[2]).Dimensions);
        // The exit sign is recognised as emergency-only lighting, while the downlight has none.
        Assert.Equal(EmergencyLightingProperty.EmergencyLightingOnly, converter.ConvertArticle(_articles[2]).EmergencyLightingProperty);

        var reader = new ConfigurationReader();
        var config = reader.LocalizeConfiguration(reader.ReadConfiguration(SampleCatalogue.DataFile("Configuration.json")), 2057);
        // The localized configuration is passed in so the first group level appears under its
        // display name, Families.
        var details = new ArticleDetailsGenerator(SampleCatalogue.Logs, SampleCatalogue.Source).GetArticleDetails(_articles[0], config);
        Assert.Equal("Downlights", details["Families"]);
        Assert.Equal("Recessed", details[Translations.MountingType]);
        // Installation dimensions are a separate value from the row's outer dimensions of
        // 200x200x100.
        Assert.Equal($"180x180x90 {Translations.MillimeterUnit}", details[Translations.InstallationDimensions]);
        Assert.Equal($"1.5 {Translations.KilogramUnit}", details[Translations.Weight]);
        Assert.Equal("90", details[Translations.ColourRenderingIndex]);
        Assert.Equal($"230 {Translations.VoltUnit}", details[Translations.NominalVoltage]);
        // The light output ratio gets a plain percent sign rather than a translated unit, and the
        // IP code is the Ip text joined directly to the digits.
        Assert.Equal("90%", details[Translations.LightOutputRatio]);
        Assert.Equal(Translations.Ip + "44", details[Translations.IpCode]);
        Assert.Equal(Translations.NoSocket, details[Translations.Socket]);
        Assert.Equal(Translations.NoEmergencyLighting, details[Translations.EmergencyLighting]);
    }
}
