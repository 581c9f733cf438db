/*
 * Runs a list of articles through every search criterion in turn and returns only those that pass
 * all of them. FilterArticles builds one filter object per criterion from SearchCriteria, then
 * chains their IsMatch checks as successive Where clauses. An article is dropped as soon as one
 * filter rejects it, and later filters never see it. Several filters, such as the CCT and
 * emergency ones, pass everything when their criterion is null or empty; others, such as CriFilter
 * and EfficacyFilter, still reject articles that lack data. Each call is traced as an activity and
 * logged on entry, on failure and on exit.
 */
using System.Diagnostics;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models.Filter;
using Dial.PlugInComponents.Model;
using Microsoft.Extensions.Logging;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
/// Keeps only the logger and the tracing source between calls; every filter is built fresh inside
/// FilterArticles.
/// </summary>
public class FilterService
{
    /// <summary>
    /// Supplies the ActivitySource used to trace each FilterArticles call.
    /// </summary>
    private InstrumentationSource _instrumentationSource;
    private readonly ILogger<FilterService> _logger;

    /// <summary>
    /// The logger is created from the factory under this class's category.
    /// </summary>
    public FilterService(
        ILoggerFactory loggerFactory,
        InstrumentationSource instrumentationSource)
    {
        _instrumentationSource = instrumentationSource;
        _logger = loggerFactory.CreateLogger<FilterService>();
    }
    
    public List<Article> FilterArticles(
        List<Article> articles,
        SearchCriteria searchCriteria)
    {
        // The whole pipeline sits inside try, including the ToList that actually runs the deferred
        // Where chain. Any exception thrown by a filter is therefore logged before it propagates.
        try
        {
            CommonLogMessages.MethodCalled(_logger, nameof(FilterArticles));
            // StartActivity returns null when nothing listens to the source, and using var accepts
            // that. The activity ends as the method returns, after the list has been built.
            using var activity = _instrumentationSource.ActivitySource.StartActivity(
                nameof(FilterArticles),
                ActivityKind.Internal);

            // Filters are constructed once per call, not once per article, so any work done in a
            // constructor runs only once.
            var applicationFilter = new ApplicationFilter(searchCriteria.Application);
            // CctFilter is the only filter given the article list. It measures the colour
            // temperature span of this unfiltered input, so "the whole range" is judged against
            // the incoming articles, not those left after earlier filters.
            var cctFilter = new CctFilter(searchCriteria.ColourTemperature, articles);
            var criFilter = new CriFilter(searchCriteria.Cri);
            var dimensionsHeightFilter = new DimensionsHeightFilter(searchCriteria.Height);
            var dimensionsLengthFilter = new DimensionsLengthFilter(searchCriteria.Length);
            var dimensionsWidthFilter = new DimensionsWidthFilter(searchCriteria.Width);
            var emergencyLightingFilter = new EmergencyLightingFilter(searchCriteria.EmergencyLightingProperties);
            var emergencyLightingPowerSupplyFilter = new EmergencyLightingPowerSupplyFilter(searchCriteria.EmergencyPowerSupply);
            // The twenty group filters share one class and differ only in the criterion and the
            // number passed with it, 1 to 20. That number must match the GroupN property it is
            // paired with.
            var group1Filter = new GroupFilter(searchCriteria.Group1, 1);
            var group2Filter = new GroupFilter(searchCriteria.Group2, 2);
            var group3Filter = new GroupFilter(searchCriteria.Group3, 3);
            var group4Filter = new GroupFilter(searchCriteria.Group4, 4);
            var group5Filter = new GroupFilter(searchCriteria.Group5, 5);
            var group6Filter = new GroupFilter(searchCriteria.Group6, 6);
            var group7Filter = new GroupFilter(searchCriteria.Group7, 7);
            var group8Filter = new GroupFilter(searchCriteria.Group8, 8);
            var group9Filter = new GroupFilter(searchCriteria.Group9, 9);
            var group10Filter = new GroupFilter(searchCriteria.Group10, 10);
            var group11Filter = new GroupFilter(searchCriteria.Group11, 11);
            var group12Filter = new GroupFilter(searchCriteria.Group12, 12);
            var group13Filter = new GroupFilter(searchCriteria.Group13, 13);
            var group14Filter = new GroupFilter(searchCriteria.Group14, 14);
            var group15Filter = new GroupFilter(searchCriteria.Group15, 15);
            var group16Filter = new GroupFilter(searchCriteria.Group16, 16);
            var group17Filter = new GroupFilter(searchCriteria.Group17, 17);
            var group18Filter = new GroupFilter(searchCriteria.Group18, 18);
            var group19Filter = new GroupFilter(searchCriteria.Group19, 19);
            var group20Filter = new GroupFilter(searchCriteria.Group20, 20);
            var ikFilter = new IkFilter(searchCriteria.Ik);
            var installationDepthFilter = new InstallationDepthFilter(searchCriteria.InstallationDepth);
            var installationLengthFilter = new InstallationLengthFilter(searchCriteria.InstallationLength);
            var installationWidthFilter = new InstallationWidthFilter(searchCriteria.InstallationWidth);
            var ipFilter = new IpFilter(searchCriteria.Ip);
            var labelFilter = new LabelFilter(searchCriteria.Label);
            var lampFluxFilter = new LampFluxFilter(searchCriteria.LampFlux);
            var lampPowerFilter = new LampPowerFilter(searchCriteria.LampPower);
            var lampTypeFilter = new LampTypeFilter(searchCriteria.LampType);
            // The calculated and plain light colour criteria are separate filters and both apply,
            // so an article must pass each one.
            var calculatedLightColourFilter = new CalculatedLightColourFilter(searchCriteria.CalculatedLightColour);
            var lightColourFilter = new LightColourFilter(searchCriteria.LightColour);
            var lightDistributionFilter = new LightDistributionFilter(searchCriteria.DcLightDistribution);
            var lumDistTypeFilter = new LumDistTypeFilter(searchCriteria.LightDistributionType);
            var totalFluxFilter = new TotalFluxFilter(searchCriteria.TotalFlux);
            var mountingTypeFilter = new MountingTypeFilter(searchCriteria.MountingType);
            var totalPowerFilter = new TotalPowerFilter(searchCriteria.TotalPower);
            // EfficacyFilter takes a Range<double>, unlike the plain Range used by the dimension
            // filters.
            var efficacyFilter = new EfficacyFilter(searchCriteria.Efficacy);
            var productTypeFilter = new ProductTypeFilter(searchCriteria.ProductType);
            var regionFilter = new RegionFilter(searchCriteria.Region);
            var shapeFilter = new ShapeFilter(searchCriteria.Shape);
            var socketFilter = new SocketFilter(searchCriteria.Socket);
            // Minimum and maximum ambient temperature are independent filters, each fed its own
            // criterion.
            var ambientTemperatureMinFilter = new AmbientTemperatureMinFilter(searchCriteria.AmbientTemperatureMin);
            var ambientTemperatureMaxFilter = new AmbientTemperatureMaxFilter(searchCriteria.AmbientTemperatureMax);


            // Where runs left to right for each article and stops at the first rejection. E.g. an
            // article failing CctFilter is never passed to CriFilter or any later filter. For the
            // filters shown here, which only read the article, order changes the cost and not the
            // result.
            return articles.Where(a => applicationFilter.IsMatch(a))
                .Where(a => cctFilter.IsMatch(a))
                .Where(a => criFilter.IsMatch(a))
                .Where(a => dimensionsHeightFilter.IsMatch(a))
                .Where(a => dimensionsLengthFilter.IsMatch(a))
                .Where(a => dimensionsWidthFilter.IsMatch(a))
                .Where(a => emergencyLightingFilter.IsMatch(a))
                .Where(a => emergencyLightingPowerSupplyFilter.IsMatch(a))
                .Where(a => group1Filter.IsMatch(a))
                .Where(a => group2Filter.IsMatch(a))
                .Where(a => group3Filter.IsMatch(a))
                .Where(a => group4Filter.IsMatch(a))
                .Where(a => group5Filter.IsMatch(a))
                .Where(a => group6Filter.IsMatch(a))
                .Where(a => group7Filter.IsMatch(a))
                .Where(a => group8Filter.IsMatch(a))
                .Where(a => group9Filter.IsMatch(a))
                .Where(a => group10Filter.IsMatch(a))
                .Where(a => group11Filter.IsMatch(a))
                .Where(a => group12Filter.IsMatch(a))
                .Where(a => group13Filter.IsMatch(a))
                .Where(a => group14Filter.IsMatch(a))
                .Where(a => group15Filter.IsMatch(a))
                .Where(a => group16Filter.IsMatch(a))
                .Where(a => group17Filter.IsMatch(a))
                .Where(a => group18Filter.IsMatch(a))
                .Where(a => group19Filter.IsMatch(a))
                .Where(a => group20Filter.IsMatch(a))
                .Where(a => ikFilter.IsMatch(a))
                .Where(a => installationDepthFilter.IsMatch(a))
                .Where(a => installationLengthFilter.IsMatch(a))
                .Where(a => installationWidthFilter.IsMatch(a))
                .Where(a => ipFilter.IsMatch(a))
                .Where(a => labelFilter.IsMatch(a))
                .Where(a => lampFluxFilter.IsMatch(a))
                .Where(a => lampPowerFilter.IsMatch(a))
                .Where(a => lampTypeFilter.IsMatch(a))
                .Where(a => calculatedLightColourFilter.IsMatch(a))
                .Where(a => lightColourFilter.IsMatch(a))
                .Where(a => lightDistributionFilter.IsMatch(a))
                .Where(a => lumDistTypeFilter.IsMatch(a))
                .Where(a => totalFluxFilter.IsMatch(a))
                .Where(a => mountingTypeFilter.IsMatch(a))
                .Where(a => totalPowerFilter.IsMatch(a))
                .Where(a => efficacyFilter.IsMatch(a))
                .Where(a => productTypeFilter.IsMatch(a))
                .Where(a => regionFilter.IsMatch(a))
                .Where(a => shapeFilter.IsMatch(a))
                .Where(a => socketFilter.IsMatch(a))
                .Where(a => ambientTemperatureMinFilter.IsMatch(a))
                .Where(a => ambientTemperatureMaxFilter.IsMatch(a))
                .ToList();
        }
        catch (Exception ex)
        {
            // Logs the failure under this method's name before rethrowing.
            CommonLogMessages.UnhandledException(_logger, ex, nameof(FilterArticles));
            
            // A bare throw rethrows the same exception with its original stack trace, so callers
            // still see which filter failed.
            throw;
        }
        finally
        {
            // Runs on both success and failure, so every MethodCalled entry is paired with a
            // MethodFinished entry.
            CommonLogMessages.MethodFinished(_logger, nameof(FilterArticles));
        }
    }
}
