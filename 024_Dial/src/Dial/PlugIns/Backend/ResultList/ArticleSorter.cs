/*
 * Orders a list of articles by one key and direction taken from a SortDefinition. SortArticles
 * first builds a new list ordered by name, number, power, flux, colour temperature and efficacy.
 * It then applies the chosen key with LINQ's stable sort, so articles tied on that key keep the
 * base order as a tie-breaker. GetCct and GetEfficacy derive colour temperature and efficacy per
 * article. Every method logs its entry and exit, and SortArticles also records a tracing activity
 * and logs and rethrows any exception.
 */
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models;
using Dial.PlugIns.Models.Enums;
using Microsoft.Extensions.Logging;
using Dial.PlugInComponents.Model;

namespace Dial.PlugIns.Backend.ResultList;

public class ArticleSorter
{
    private readonly InstrumentationSource _instrumentationSource;
    private readonly ILogger<ArticleSorter> _logger;

    public ArticleSorter(
        ILoggerFactory loggerFactory,
        InstrumentationSource instrumentationSource)
    {
        _instrumentationSource = instrumentationSource;
        _logger = loggerFactory.CreateLogger<ArticleSorter>();
    }

    public List<Article> SortArticles(List<Article> articles, SortDefinition sortDefinition)
    {
        const string methodName = nameof(SortArticles);

        try
        {
            CommonLogMessages.MethodCalled(_logger, methodName);
            using var activity = _instrumentationSource.ActivitySource.StartActivity(methodName, System.Diagnostics.ActivityKind.Internal);

            var sortValue = sortDefinition.SortValue;
            var order = sortDefinition.Order;

            // This step always returns a new list, so the caller's list is not reordered. It must
            // run before the key sort, because that sort breaks ties only by the existing order.
            articles = PerformStandardSorting(articles);

            // Only ASC selects ascending; any other Order value goes to descending.
            return (order is SortOrder.ASC)
                ? SortAscending(articles, sortValue)
                : SortDescending(articles, sortValue);
        }
        catch (Exception ex)
        {
            CommonLogMessages.UnhandledException(_logger, ex, methodName);
            throw;
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, methodName);
        }
    }

    private List<Article> SortAscending(List<Article> articles, SortValue sortValue)
    {
        const string methodName = nameof(SortAscending);
        CommonLogMessages.MethodCalled(_logger, methodName);

        try
        {
            return sortValue switch
            {
                SortValue.None => articles,
                SortValue.ArticleNumber => articles.OrderBy(a => a.Number).ToList(),
                SortValue.Power => articles.OrderBy(a => a.Power).ToList(),
                SortValue.Flux => articles.OrderBy(a => a.Flux).ToList(),
                SortValue.CCT => articles.OrderBy(a => GetCct(a)).ToList(),
                SortValue.Efficiency => articles.OrderBy(a => GetEfficacy(a)).ToList(),
                SortValue.SortNum => articles.OrderBy(a => a.SortNo).ToList(),
                _ => articles
            };
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, methodName);
        }
    }

    private List<Article> SortDescending(List<Article> articles, SortValue sortValue)
    {
        const string methodName = nameof(SortDescending);
        CommonLogMessages.MethodCalled(_logger, methodName);

        try
        {
            return sortValue switch
            {
                SortValue.None => articles.OrderByDescending(a => a.Name).ToList(),
                SortValue.ArticleNumber => articles.OrderByDescending(a => a.Number).ToList(),
                SortValue.Power => articles.OrderByDescending(a => a.Power).ToList(),
                SortValue.Flux => articles.OrderByDescending(a => a.Flux).ToList(),
                SortValue.CCT => articles.OrderByDescending(a => GetCct(a)).ToList(),
                SortValue.Efficiency => articles.OrderByDescending(a => GetEfficacy(a)).ToList(),
                SortValue.SortNum => articles.OrderByDescending(a => a.SortNo).ToList(),
                _ => articles
            };
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, methodName);
        }
    }

    private List<Article> PerformStandardSorting(List<Article> articles)
    {
        const string methodName = nameof(PerformStandardSorting);
        CommonLogMessages.MethodCalled(_logger, methodName);

        try
        {
            return [.. articles
                .OrderBy(a => a.Name)
                .ThenBy(a => a.Number)
                .ThenBy(a => a.Power)
                .ThenBy(a => a.Flux)
                .ThenBy(GetCct)
                .ThenBy(GetEfficacy)];
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, methodName);
        }
    }

    private double GetCct(Article article)
    {
        const string methodName = nameof(GetCct);
        // Runs once per article for each sort that uses it as a key, so these log lines repeat per
        // article.
        CommonLogMessages.MethodCalled(_logger, methodName);

        try
        {
            // Reads only the first lamp of the first equipment. A missing equipment or lamp, an
            // unparsable value such as "3000K" or a non-positive number all yield 0, so such
            // articles sort first ascending and last descending; "3000" yields 3000.
            return article?.Equipments?.FirstOrDefault()?.Lamps?.Any() == true
                && int.TryParse(article.Equipments[0].Lamps[0].ColorTemperature, out int cct)
                && cct > 0
                    ? (double)cct
                    : 0;
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, methodName);
        }
    }

    private double GetEfficacy(Article article)
    {
        const string methodName = nameof(GetEfficacy);
        CommonLogMessages.MethodCalled(_logger, methodName);
        try
        {
            // Power of zero or below yields 0 instead of dividing. Otherwise the result is flux
            // over power, for example flux 1250 over power 10 gives 125. Rounding to one decimal
            // makes values that differ only further out compare equal, and those fall back to the
            // base order.
            return article.Power > 0
                ? Math.Round(article.Flux / article.Power, 1)
                : 0;
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, methodName);
        }
    }
}
