/*
 * Filters an article list down to the articles whose name, number or description contains the
 * trimmed search text, ignoring case. SearchByText runs the filter inside a telemetry activity
 * with call and finish logging. The three private checks follow one pattern: each logs its own
 * entry and exit, returns false for a null field, and otherwise compares lowered copies of both
 * strings. Any exception during filtering is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Backend.Abstractions.ArticleSearch;
using Dial.PlugInComponents.Model;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Backend.ArticleSearch
{
    public class TextSearch : ITextSearch
    {
        private InstrumentationSource _instrumentationSource;
        private readonly ILogger<TextSearch> _logger;

        public TextSearch(ILoggerFactory loggerFactory, InstrumentationSource instrumentationSource)
        {
            _instrumentationSource = instrumentationSource;
            _logger = loggerFactory.CreateLogger<TextSearch>();
        }

        public List<Article> SearchByText(List<Article> articles, string searchValue)
        {
            try
            {
                CommonLogMessages.MethodCalled(_logger, nameof(SearchByText));
                using var activity = _instrumentationSource.ActivitySource.StartActivity(nameof(SearchByText), ActivityKind.Internal);
                // A null searchValue throws here and is logged and rethrown. A value that is empty
                // after trimming matches every article with at least one non-null field, since
                // Contains of an empty string is true.
                string search = searchValue.Trim();
                // The checks short-circuit, so the description is examined only when both name and
                // number miss. ToList runs the filter inside the try, so errors raised by it reach
                // the catch.
                return articles.Where(a => CheckArticleName(a.Name, search) || CheckArticleNumber(a.Number, search) || CheckArticleDescription(a.DescriptionText, search)).ToList();
            }
            catch (Exception ex)
            {
                CommonLogMessages.UnhandledException(_logger, ex, nameof(SearchByText));
                throw;
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(SearchByText));
            }
        }
        private bool CheckArticleName(string name, string searchValue)
        {
            CommonLogMessages.MethodCalled(_logger, nameof(CheckArticleName));
            try
            {
                if (name != null)
                {
                    // ToLower uses the current culture; for example, "ABC-12" matches the search
                    // "c-1".
                    return name.ToLower().Contains(searchValue.ToLower());
                }
                return false;
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(CheckArticleName));
            }


        }

        private bool CheckArticleNumber(string number, string searchValue)
        {
            CommonLogMessages.MethodCalled(_logger, nameof(CheckArticleNumber));
            try
            {
                if (number != null)
                {
                    return number.ToLower().Contains(searchValue.ToLower());
                }
                return false;
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(CheckArticleNumber));
            }

        }

        private bool CheckArticleDescription(string description, string searchValue)
        {
            CommonLogMessages.MethodCalled(_logger, nameof(CheckArticleDescription));
            try
            {
                if (description != null)
                {
                    return description.ToLower().Contains(searchValue.ToLower());
                }
                return false;
            }
            finally
            {
                CommonLogMessages.MethodFinished(_logger, nameof(CheckArticleDescription));
            }

        }
    }
}
