/*
 * Normalizes loaded article data in place. CorrectArticleInfos walks every article, first
 * replacing placeholder lamp socket values with the translated NoSocket text. It then fills an
 * article's length, width and height from its first data item's size string when all of its own
 * dimensions are zero. Both steps log entry and exit; any exception is logged and rethrown, and
 * the articles already processed stay changed.
 */
using Microsoft.Extensions.Logging;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugInComponents.Model;
using Dial.PlugInComponents.Translations;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dial.PlugIns.Backend.DataCorrection;

public class DataCorrector
{
    private InstrumentationSource _instrumentationSource;

    private readonly ILogger<DataCorrector> _logger;

    public DataCorrector(ILoggerFactory loggerFactory, InstrumentationSource instrumentationSource)
    {
        _instrumentationSource = instrumentationSource;
        _logger = loggerFactory.CreateLogger<DataCorrector>();
    }
    public void CorrectArticleInfos(List<Article> articles)
    {
        try
        {
            CommonLogMessages.MethodCalled(_logger, nameof(CorrectArticleInfos));
            using var activity = _instrumentationSource.ActivitySource.StartActivity(nameof(CorrectArticleInfos), ActivityKind.Internal);
            foreach (var article in articles)
            {
                CorrectSockets(article);

                FillMissingCaseInformation(article);
            }
        }
        catch (Exception ex)
        {
            CommonLogMessages.UnhandledException(_logger, ex, nameof(CorrectArticleInfos));
            throw;
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, nameof(CorrectArticleInfos));
        }
    }

    private void CorrectSockets(Article article)
    {
        try
        {
            CommonLogMessages.MethodCalled(_logger, nameof(CorrectSockets));
            for (var i = 0; i < article.Lamps.Count; i++)
            {
                // Null or empty sockets, "led" in any letter case, and exactly "-", "--" or "---"
                // count as no socket; any other value, such as "E27", stays unchanged.
                if (string.IsNullOrEmpty(article.Lamps[i].Socket) || article.Lamps[i].Socket.ToLower().Equals("led") || article.Lamps[i].Socket.Equals("-")
                || article.Lamps[i].Socket.Equals("--") || article.Lamps[i].Socket.Equals("---"))
                {
                    article.Lamps[i].Socket = Translations.NoSocket;
                }
            }
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, nameof(CorrectSockets));
        }


    }

    private void FillMissingCaseInformation(Article article)
    {
        try
        {
            CommonLogMessages.MethodCalled(_logger, nameof(FillMissingCaseInformation));
            // Only articles with exactly one data item and all four dimensions zero are filled, so
            // existing measurements are not overwritten.
            if ((article is not null) && article.Length == 0 && article.Width == 0 && article.Height == 0 && article.Diameter == 0 && article.NrDataItems == 1
                && !string.IsNullOrEmpty(article.FirstDataItemWithLeoSizeInMillimeter))
            {
                // Expects three parts split on 'x'; for example, "1200x300x80" gives 1.2, 0.3 and
                // 0.08 after dividing by 1000. Fewer parts throw IndexOutOfRangeException, and a
                // non-numeric part throws FormatException; parsing follows the current culture.
                string[] dimensions = article.FirstDataItemWithLeoSizeInMillimeter.Split('x');
                article.Length = Convert.ToDouble(dimensions[0]) / 1000;
                article.Width = Convert.ToDouble(dimensions[1]) / 1000;
                article.Height = Convert.ToDouble(dimensions[2]) / 1000;
            }


        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, nameof(FillMissingCaseInformation));
        }


    }
}
