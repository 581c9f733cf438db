using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Backend.Abstractions.ArticleDetails;
using Dial.PlugIns.Backend.ArticleDetails;
using Dial.PlugIns.Backend.ArticleSearch;
using Dial.PlugInComponents.Model;
using Dial.PlugInComponents.Translations;
using Dial.PlugIns.Models;
using Dial.PlugIns.Models.Enums;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Backend.ResultList
{
    /// <summary>
    /// Converts an <see cref="Article"/> to a <see cref="ResultListArticle"/>.
    /// </summary>
    public sealed class ArticleToResultListArticleConverter : IArticleToResultListArticleConverter
    {
        private ArticleDetailsGenerator articleDetailsGenerator;
        private readonly InstrumentationSource _instrumentationSource;
        private readonly ILogger<ArticleToResultListArticleConverter> _logger;
        /// <summary>
        /// Shown instead of a value whenever data is missing: zero power or flux, no lamps, blank
        /// CCT or dimensions, and power not above zero for efficacy.
        /// </summary>
        private const string Placeholder = "-";

        /// <summary>
        /// Initializes a new instance of the <see cref="ArticleToResultListArticleConverter"/> class for unit tests.
        /// </summary>
        /// <param name="articleDetailsGenerator">Article details generator that provides all the texts and values that need to be set for the result list.</param>
        /// <param name="loggerFactory">The logger factory used to create a logger with context information for the result list of article to result list artice.</param>
        /// <param name="instrumentationSource">The instrumentation source.</param>
        public ArticleToResultListArticleConverter(
            ArticleDetailsGenerator articleDetailsGenerator,
            ILoggerFactory loggerFactory,
            InstrumentationSource instrumentationSource)
        {
            this.articleDetailsGenerator = articleDetailsGenerator;
            _instrumentationSource = instrumentationSource;
            _logger = loggerFactory.CreateLogger<ArticleToResultListArticleConverter>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArticleToResultListArticleConverter"/> class.
        /// </summary>
        /// <param name="loggerFactory">The logger factory used to create a logger with context information for the result list of article to result list artice.</param>
        /// <param name="instrumentationSource">The instrumentation source.</param>
        public ArticleToResultListArticleConverter(
            ILoggerFactory loggerFactory,
            InstrumentationSource instrumentationSource)
            : this(
                new ArticleDetailsGenerator(loggerFactory, instrumentationSource),
                loggerFactory,
                instrumentationSource)
        {
        }
        
        /// <summary>
        /// Converts an <see cref="Article"/> to a <see cref="ResultListArticle"/>.
        /// </summary>
        /// <param name="article">The article.</param>
        /// <returns>Returns a <see cref="ResultListArticle"/>.</returns>
        public ResultListArticle ConvertArticle(Article article)
        {
            try
            {
                _logger.MethodCalled(nameof(ConvertArticle));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(ConvertArticle),
                        System.Diagnostics.ActivityKind.Internal))
                {
                    // The getters below all run inside this activity. The Database and Leos
                    // members are used without null checks, so a null there throws, gets logged
                    // below and is rethrown.
                    return new ResultListArticle
                    {
                        UpdateGuid = article.UpdateGuid,
                        DatabaseInternalName = article.Database.InternalName,
                        NodeId = article.NodeId,
                        ArticleName = article.Name,
                        ArticleNumber = article.Number,
                        PictureId = article.Picture,
                        LdcId = article.Ldc,
                        Power = GetPowerWithUnitOrPlaceholder(article.Power),
                        LampPower = GetLampPowerWithUnitOrPlaceholder(article.Lamps),
                        Flux = GetFluxWithUnitOrPlaceholder(article.TotalFlux),
                        Cct = GetCctOrPlaceholder(article),
                        Efficacy = GetEfficacyWithUnitOrPlaceholder(article.TotalFlux, article.Power),
                        Dimensions = GetDimensionsOrPlaceholder(article),
                        EmergencyLightingProperty = article.Leos.Any() 
                            ? EmergencyLightingPropertyDetector.GetEmergencyLightingProperty(article) : 
                            EmergencyLightingProperty.None,
                        BaseArticle = article,
                    };
                }
            }
            catch (Exception exception)
            {
                 // `throw;` keeps the original stack trace. The finally block logs MethodFinished
                 // on both the success and failure paths.
                 _logger.UnhandledException(exception, nameof(ConvertArticle));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(ConvertArticle)); 
            }
        }

        /// <summary>
        /// Converts the powerValue to a string.
        /// </summary>
        /// <param name="power">The power value.</param>
        /// <returns>Returns the power value or a Placeholder with the unit after the value.</returns>
        private string GetPowerWithUnitOrPlaceholder(double power)
        {
            // The private helpers log entry and exit only. They start no activity and do no
            // exception logging.
            _logger.MethodCalled(nameof(GetPowerWithUnitOrPlaceholder));
            try
            {
                // Exact comparison with zero: only 0 becomes the placeholder. Negative or tiny
                // values are printed, e.g. -5 gives "-5" followed by the watts unit.
                if (power == 0)
                {
                    return Placeholder;
                }

                // The invariant culture keeps '.' as the decimal separator whatever the thread
                // culture, so 12.5 prints as "12.5", not "12,5".
                return $"{power.ToString(CultureInfo.InvariantCulture)} {Translations.WattsUnit}";
            }
            finally
            {
                _logger.MethodFinished(nameof(GetPowerWithUnitOrPlaceholder));
            }
        }

        /// <summary>
        /// Converts the lampPowerValue to a string.
        /// </summary>
        /// <param name="lamps">List of lamp objects containing power and units.</param>
        /// <returns>Returns the power value or a Placeholder with the unit after the value.</returns>
        public string GetLampPowerWithUnitOrPlaceholder(List<Lamp> lamps)
        {
            try
            {
                _logger.MethodCalled(nameof(GetLampPowerWithUnitOrPlaceholder));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(GetLampPowerWithUnitOrPlaceholder),
                           System.Diagnostics.ActivityKind.Internal))
                {
                    double sumLampPower = 0;

                    // Only a null or empty list gives the placeholder. Lamps that are all 0 W
                    // still print "0" with the unit, unlike article power, where 0 means missing.
                    if (lamps == null || lamps.Count <= 0)
                    {
                        return Placeholder;
                    }

                    foreach (var lamp in lamps)
                    {
                        // Lamp powers are added up, e.g. two lamps of 14 and 14 give "28" followed
                        // by the watts unit.
                        sumLampPower += lamp.Power;
                    }

                    return $"{sumLampPower.ToString(CultureInfo.InvariantCulture)} {Translations.WattsUnit}";
                }
            }
            catch (Exception exception)
            {
                _logger.UnhandledException(exception, nameof(GetLampPowerWithUnitOrPlaceholder));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetLampPowerWithUnitOrPlaceholder));
            }
        }

        /// <summary>
        /// Converts the flux to a string.
        /// </summary>
        /// <param name="flux">The flux value.</param>
        /// <returns>Returns the flux value or a placeholder with the unit after the value.</returns>
        private string GetFluxWithUnitOrPlaceholder(double flux)
        {
            _logger.MethodCalled(nameof(GetFluxWithUnitOrPlaceholder));
            try
            {
                // Same rule as power: only an exact 0 is treated as missing.
                if (flux == 0)
                {
                    return Placeholder;
                }

                return $"{flux.ToString(CultureInfo.InvariantCulture)} {Translations.LuminousFluxUnit}";
            }
            finally
            {
                _logger.MethodFinished(nameof(GetFluxWithUnitOrPlaceholder));
            }
        }

        /// <summary>
        /// Gets the efficacy calculated of the flux value devided by the power value of the article with a unit in a human readable string or a placeholder.
        /// </summary>
        /// <param name="flux">Flux value of the article.</param>
        /// <param name="power">Power value of the article.</param>
        /// <returns>
        /// Returns the calculated efficacy of the article or a placeholder.
        /// </returns>
        public string GetEfficacyWithUnitOrPlaceholder(double flux, double power)
        {
            try
            {                _logger.MethodCalled(nameof(GetEfficacyWithUnitOrPlaceholder));

                 using (_instrumentationSource.ActivitySource.StartActivity(nameof(GetEfficacyWithUnitOrPlaceholder),
                           System.Diagnostics.ActivityKind.Internal))
                 {
                     // Requiring power above zero keeps zero and negative power out of the
                     // efficacy calculation. A zero flux with positive power still reaches
                     // CalculateEfficacy and yields a value, not the placeholder.
                     if (power > 0)
                     {
                         return $"{articleDetailsGenerator.CalculateEfficacy(flux, power)} {Translations.LumenPerWattsUnit}";
                     }

                     return Placeholder;
                 }
            }
            catch (Exception exception)
            {
                _logger.UnhandledException(exception, nameof(GetEfficacyWithUnitOrPlaceholder));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetEfficacyWithUnitOrPlaceholder));
            }
        }

        /// <summary>
        /// Gets CCT if the temp of the article is not null or empty otherwise a placeholder string.
        /// </summary>
        /// <param name="article">An article.</param>
        /// <returns>Returns a string with CCT value or a placeholder.</returns>
        public string GetCctOrPlaceholder(Article article)
        {
            try
            {
                _logger.MethodCalled(nameof(GetCctOrPlaceholder));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(GetCctOrPlaceholder),
                           System.Diagnostics.ActivityKind.Internal))
                {
                    var cct = articleDetailsGenerator.GetCct(article);

                    // The colour-adjustable text is returned as it stands, with no kelvin unit. It
                    // is checked before the unit is appended for that reason.
                    if (cct.Equals(Translations.ColourAdjustable))
                    {
                        return Translations.ColourAdjustable;
                    }

                    // Whitespace-only CCT text counts as missing.
                    if (!string.IsNullOrWhiteSpace(cct))
                    {
                        return $"{cct} {Translations.KelvinUnit}";
                    }

                    return Placeholder;
                }
            }
            catch (Exception exception)
            {
                _logger.UnhandledException(exception, nameof(GetCctOrPlaceholder));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetCctOrPlaceholder));
            }
        }

        /// <summary>
        /// Gets the dimensions of the Article or a placeholder.
        /// </summary>
        /// <param name="article">An article.</param>
        /// <returns>Returns the dimensions of the article or a placeholder.</returns>
        public string GetDimensionsOrPlaceholder(Article article)
        {
            try
            {
                _logger.MethodCalled(nameof(GetDimensionsOrPlaceholder));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(GetDimensionsOrPlaceholder),
                           System.Diagnostics.ActivityKind.Internal))
                {
                    var dimensions = articleDetailsGenerator.GetDimensions(article);
                    // The generator's dimension text is passed through as is, with no unit added
                    // here. Whitespace-only text becomes the placeholder.
                    if (!string.IsNullOrWhiteSpace(dimensions))
                    {
                        return dimensions;
                    }

                    return Placeholder;
                }
            }
            catch (Exception exception)
            {
                _logger.UnhandledException(exception, nameof(GetDimensionsOrPlaceholder));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetDimensionsOrPlaceholder));
            }
        }
    }
}
