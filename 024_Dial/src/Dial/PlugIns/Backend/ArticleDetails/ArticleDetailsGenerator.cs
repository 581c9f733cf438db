/*
 * Turns an Article and its localized configuration into an ordered set of label-to-text pairs for
 * display. GetArticleDetails creates one dictionary and passes it through seven section loaders in
 * a fixed order: groups, mounting and case, technical values, lamps, additional classifications,
 * safety and emergency. Every entry goes through AddDetail, which keeps the first value stored
 * under a label, so a label filled by an earlier section is never overwritten by a later one.
 * Dimension, efficacy and colour temperature text come from helper methods, two of them internal
 * and GetCct public and virtual. Each method logs its own start and finish.
 */
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugInComponents.Model;
using Dial.PlugInComponents.Translations;
using Dial.PlugIns.Backend.Abstractions.ArticleDetails;
using Dial.PlugIns.Models;
using Microsoft.Extensions.Logging;
using System.Globalization;

namespace Dial.PlugIns.Backend.ArticleDetails
{
    /// <inheritdoc />
    public class ArticleDetailsGenerator : IArticleDetailsGenerator
    {
        /// <summary>
        /// Activity source holder; GetArticleDetails opens one activity per call through it.
        /// </summary>
        private InstrumentationSource ev;
        private readonly ILogger<ArticleDetailsGenerator> _logger;

        /// <summary>
        /// Both dependencies are stored once; the logger is created here from the factory, typed to
        /// this class.
        /// </summary>
        public ArticleDetailsGenerator(ILoggerFactory loggerFactory, InstrumentationSource instrumentationSource)
        {
            ev = instrumentationSource;
            _logger = loggerFactory.CreateLogger<ArticleDetailsGenerator>();
        }

        /// <inheritdoc />
        public Dictionary<string, string> GetArticleDetails(Article article, LocalizedConfiguration config)
        {
            // Only this public entry catches: exceptions from any section loader reach here, are
            // logged with the method name and rethrown unchanged, so callers still see the
            // original failure.
            try
            {
                // Paired with MethodFinished in the finally block, which runs on normal return and
                // on a rethrown exception alike.
                _logger.MethodCalled(nameof(GetArticleDetails));

                // The using scope closes the activity when the dictionary is returned or an
                // exception leaves the block.
                using (ev.ActivitySource.StartActivity(nameof(GetArticleDetails)))
                {
                    // Shared by all loaders; the section order below matters because AddDetail
                    // keeps the first value per label.
                    var details = new Dictionary<string, string>();

                    // Groups
                    LoadGroupInfos(details, article, config);

                    // Mounting/Case
                    LoadMountingAndCaseInformation(details, article);

                    // Technical
                    LoadTechnicalInfos(details, article);

                    // Lamp & Light Source
                    LoadLampInfos(details, article);

                    // Additional DC
                    LoadAdditionalDcs(details, article);

                    // Safety
                    LoadSafetyInfo(details, article);

                    // Emergency
                    LoadEmergencyInfo(details, article);

                    // Sections that found nothing add no entry, except the lamp section's lamp
                    // count and the emergency lighting row, which is always added.
                    return details;
                }
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex, nameof(GetArticleDetails));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetArticleDetails));
            }
        }

        /// <summary>
        /// Each of the twenty slots follows the same rule: the configured display name must be
        /// non-blank, the article must have a group under the matching key, and that group must
        /// hold at least one element. The value is the element names, deduplicated in first-seen
        /// order and joined with ", ". There is no catch, so a failure propagates to
        /// GetArticleDetails.
        /// </summary>
        private void LoadGroupInfos(Dictionary<string, string> details, Article article, LocalizedConfiguration config)
        {
            _logger.MethodCalled(nameof(LoadGroupInfos));

            try
            {
                // Group1–Group20
                if (!string.IsNullOrWhiteSpace(config.Group1DisplayName) &&
                    article.Groups.ContainsKey("Group1") && article.Groups["Group1"].Elements.Any())
                {
                    // Example: names "Office", "Retail", "Office" become "Office, Retail". If two
                    // slots share a display name, AddDetail keeps the lower-numbered slot.
                    AddDetail(details, config.Group1DisplayName,
                        string.Join(", ", article.Groups["Group1"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group2DisplayName) &&
                    article.Groups.ContainsKey("Group2") && article.Groups["Group2"].Elements.Any())
                {
                    AddDetail(details, config.Group2DisplayName,
                        string.Join(", ", article.Groups["Group2"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group3DisplayName) &&
                    article.Groups.ContainsKey("Group3") && article.Groups["Group3"].Elements.Any())
                {
                    AddDetail(details, config.Group3DisplayName,
                        string.Join(", ", article.Groups["Group3"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group4DisplayName) &&
                    article.Groups.ContainsKey("Group4") && article.Groups["Group4"].Elements.Any())
                {
                    AddDetail(details, config.Group4DisplayName,
                        string.Join(", ", article.Groups["Group4"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group5DisplayName) &&
                    article.Groups.ContainsKey("Group5") && article.Groups["Group5"].Elements.Any())
                {
                    AddDetail(details, config.Group5DisplayName,
                        string.Join(", ", article.Groups["Group5"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group6DisplayName) &&
                    article.Groups.ContainsKey("Group6") && article.Groups["Group6"].Elements.Any())
                {
                    AddDetail(details, config.Group6DisplayName,
                        string.Join(", ", article.Groups["Group6"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group7DisplayName) &&
                    article.Groups.ContainsKey("Group7") && article.Groups["Group7"].Elements.Any())
                {
                    AddDetail(details, config.Group7DisplayName,
                        string.Join(", ", article.Groups["Group7"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group8DisplayName) &&
                    article.Groups.ContainsKey("Group8") && article.Groups["Group8"].Elements.Any())
                {
                    AddDetail(details, config.Group8DisplayName,
                        string.Join(", ", article.Groups["Group8"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group9DisplayName) &&
                    article.Groups.ContainsKey("Group9") && article.Groups["Group9"].Elements.Any())
                {
                    AddDetail(details, config.Group9DisplayName,
                        string.Join(", ", article.Groups["Group9"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group10DisplayName) &&
                    article.Groups.ContainsKey("Group10") && article.Groups["Group10"].Elements.Any())
                {
                    AddDetail(details, config.Group10DisplayName,
                        string.Join(", ", article.Groups["Group10"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group11DisplayName) &&
                    article.Groups.ContainsKey("Group11") && article.Groups["Group11"].Elements.Any())
                {
                    AddDetail(details, config.Group11DisplayName,
                        string.Join(", ", article.Groups["Group11"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group12DisplayName) &&
                    article.Groups.ContainsKey("Group12") && article.Groups["Group12"].Elements.Any())
                {
                    AddDetail(details, config.Group12DisplayName,
                        string.Join(", ", article.Groups["Group12"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group13DisplayName) &&
                    article.Groups.ContainsKey("Group13") && article.Groups["Group13"].Elements.Any())
                {
                    AddDetail(details, config.Group13DisplayName,
                        string.Join(", ", article.Groups["Group13"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group14DisplayName) &&
                    article.Groups.ContainsKey("Group14") && article.Groups["Group14"].Elements.Any())
                {
                    AddDetail(details, config.Group14DisplayName,
                        string.Join(", ", article.Groups["Group14"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group15DisplayName) &&
                    article.Groups.ContainsKey("Group15") && article.Groups["Group15"].Elements.Any())
                {
                    AddDetail(details, config.Group15DisplayName,
                        string.Join(", ", article.Groups["Group15"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group16DisplayName) &&
                    article.Groups.ContainsKey("Group16") && article.Groups["Group16"].Elements.Any())
                {
                    AddDetail(details, config.Group16DisplayName,
                        string.Join(", ", article.Groups["Group16"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group17DisplayName) &&
                    article.Groups.ContainsKey("Group17") && article.Groups["Group17"].Elements.Any())
                {
                    AddDetail(details, config.Group17DisplayName,
                        string.Join(", ", article.Groups["Group17"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group18DisplayName) &&
                    article.Groups.ContainsKey("Group18") && article.Groups["Group18"].Elements.Any())
                {
                    AddDetail(details, config.Group18DisplayName,
                        string.Join(", ", article.Groups["Group18"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group19DisplayName) &&
                    article.Groups.ContainsKey("Group19") && article.Groups["Group19"].Elements.Any())
                {
                    AddDetail(details, config.Group19DisplayName,
                        string.Join(", ", article.Groups["Group19"].Elements.Select(e => e.Value.Name).Distinct()));
                }


                if (!string.IsNullOrWhiteSpace(config.Group20DisplayName) &&
                    article.Groups.ContainsKey("Group20") && article.Groups["Group20"].Elements.Any())
                {
                    AddDetail(details, config.Group20DisplayName,
                        string.Join(", ", article.Groups["Group20"].Elements.Select(e => e.Value.Name).Distinct()));
                }
            }
            finally
            {
                // Runs after all twenty checks, or after the first exception.
                _logger.MethodFinished(nameof(LoadGroupInfos));
            }
        }

        private void LoadMountingAndCaseInformation(Dictionary<string, string> details, Article article)
        {
            _logger.MethodCalled(nameof(LoadMountingAndCaseInformation));

            try
            {
                // Mounting Place
                if (article.DCMountingPlace.Any())
                {
                    AddDetail(details, Translations.MountingPlace,
                        string.Join(", ", article.DCMountingPlace.Select(x => x.Value)));
                }

                // Mounting Type
                if (!string.IsNullOrWhiteSpace(article.MountingTypes[0].MountingType))
                {
                    // Only the first mounting type entry is considered; a blank value adds
                    // nothing.
                    AddDetail(details, Translations.MountingType, article.MountingTypes[0].MountingType);
                }

                // Dimensions
                var dimensions = GetDimensions(article);
                if (!string.IsNullOrWhiteSpace(dimensions))
                {
                    // GetDimensions returns an empty string when nothing usable is found, which
                    // this check turns into no entry.
                    AddDetail(details, Translations.Dimensions, dimensions);
                }

                // Mounting Dimensions
                var mountingDimensions = GetInstallationDimensions(article);
                if (!string.IsNullOrWhiteSpace(mountingDimensions))
                {
                    // Same empty-string convention as the outer dimensions.
                    AddDetail(details, Translations.InstallationDimensions, mountingDimensions);
                }

                // Weight
                if (article.Weight > 0)
                {
                    // The "0.##" format keeps at most two decimals and drops trailing zeros: 1.5
                    // shows "1.5", 2.0 shows "2", 1.256 shows "1.26". The decimal separator
                    // follows the current culture.
                    AddDetail(details, Translations.Weight, $"{article.Weight:0.##} {Translations.KilogramUnit}");
                }

                // Shape
                if (article.DCShape.Any())
                {
                    // Only the first shape value is shown, even if more exist.
                    AddDetail(details, Translations.Shape, article.DCShape[0].Value);
                }

                // Tiltable
                if (article is { Tiltable: true, MaxTiltAngle: > 0 })
                {
                    // The property pattern needs both the flag and a positive angle; a tiltable
                    // article with angle 0 gets no entry. Example: 30 shows "30°".
                    AddDetail(details, Translations.Tiltable, $"{article.MaxTiltAngle:0.##}°");
                }

                // Adjustability
                if (article.DCAdjustability.Any())
                {
                    AddDetail(details, Translations.Adjustability,
                        string.Join(", ", article.DCAdjustability.Select(x => x.Value)));
                }
            }
            finally
            {
                _logger.MethodFinished(nameof(LoadMountingAndCaseInformation));
            }
        }

        private void LoadTechnicalInfos(Dictionary<string, string> details, Article article)
        {
            _logger.MethodCalled(nameof(LoadTechnicalInfos));

            try
            {
                // Total Flux
                if (article.TotalFlux > 0)
                {
                    // F0 rounds to a whole number: 1234.6 shows "1235".
                    AddDetail(details, Translations.LuminousFlux,
                        $"{article.TotalFlux:F0} {Translations.LuminousFluxUnit}");
                }

                // Power
                if (article.Power > 0)
                {
                    // Same two-decimal format as weight; 24 shows "24".
                    AddDetail(details, Translations.Power, $"{article.Power:0.##} {Translations.WattsUnit}");
                }

                // Luminous Efficiency
                if (article.Power > 0)
                {
                    // The Power > 0 guard keeps CalculateEfficacy from dividing by zero. The
                    // numerator is article.Flux, not TotalFlux. Example: Flux 3500, Power 27 gives
                    // "129.6".
                    AddDetail(details, Translations.LuminousEfficacy,
                        CalculateEfficacy(article.Flux, article.Power) + " " + Translations.LumenPerWattsUnit);
                }

                // Nominal Voltage
                if (!string.IsNullOrWhiteSpace(article.NominalVoltage) && !article.NominalVoltage.ToLower().Replace("v", "").Trim().Equals("0"))
                {
                    // The check lowercases, removes every "v" and trims, so "230V" passes and "0
                    // V" reduces to "0" and is skipped. The displayed text is lowercased and has
                    // "v" removed but is not trimmed.
                    AddDetail(details, Translations.NominalVoltage,
                        article.NominalVoltage.ToLower().Replace("v", "") + " " + Translations.VoltUnit);
                }

                // LOR - show only if all light emitting equipments have the same LOR value
                if (article.Lor.Any())
                {
                    // Both conditions mean every LOR value is equal; mixed values, such as 0.8 and
                    // 0.9, produce no entry at all.
                    if (article.Lor.Count == 1 || article.Lor.Distinct().Count() == 1)
                    {
                        // The ratio is scaled to percent with at most two decimals: 0.85 shows
                        // "85%", 0.8567 shows "85.67%".
                        AddDetail(details, Translations.LightOutputRatio, $"{article.Lor[0] * 100:0.##}%");
                    }
                }
            }
            finally
            {
                _logger.MethodFinished(nameof(LoadTechnicalInfos));
            }
        }

        private void LoadLampInfos(Dictionary<string, string> details, Article article)
        {
            _logger.MethodCalled(nameof(LoadLampInfos));

            try
            {
                // With no lamps the whole section is skipped, including the lamp count row.
                if (!article.Lamps.Any())
                {
                    return;
                }

                // CRI uses one chosen lamp, but the type and socket rows below use every lamp in
                // this list.
                var lamps = article.Lamps;

                // Take first equipment without SortNo
                var equipment = GetDefaultEquipment(article);

                // Take first lamp in this equipment for CRI and CCT
                var lamp = GetLampFromEquipment(equipment);

                // CRI
                if (lamp is { ColorIndex: > 0 })
                {
                    // Colour rendering comes only from the first lamp of the default equipment.
                    // The pattern also handles a null lamp when that equipment has no lamps.
                    AddDetail(details, Translations.ColourRenderingIndex, lamp.ColorIndex.ToString());
                }

                // CCT
                string cct = GetCct(article);
                // GetCct returns either the adjustable label, a numeric string or an empty string;
                // the adjustable label is shown without the Kelvin unit.
                if (cct.Equals(Translations.ColourAdjustable))
                {
                    AddDetail(details, Translations.ColourTemperature, Translations.ColourAdjustable);
                }
                else if (!string.IsNullOrWhiteSpace(cct))
                {
                    // Example: "3000" shows "3000" followed by the Kelvin unit text.
                    AddDetail(details, Translations.ColourTemperature, cct + " " + Translations.KelvinUnit);
                }

                // Lamp type
                if (lamps.Select(l => l.DCLampType).Any())
                {
                    // The lamp list is non-empty at this point, so this condition holds; lamp
                    // types are deduplicated and joined with ", ".
                    AddDetail(details, Translations.LightSource,
                        string.Join(", ", lamps.Select(l => l.DCLampType).Distinct()));
                }

                // Socket
                if (lamps.Select(l => l.Socket).Any(s => s != null))
                {
                    // This needs at least one lamp with a non-null socket; the distinct socket
                    // values are then joined.
                    AddDetail(details, Translations.Socket,
                        string.Join(", ", lamps.Select(l => l.Socket).Distinct()));
                }

                // Number of lamps
                AddDetail(details, Translations.NumberOfLamps, article.NrLamps.ToString());
            }
            finally
            {
                _logger.MethodFinished(nameof(LoadLampInfos));
            }
        }

        /// <summary>
        /// Selection order: if every equipment has SortNo 0, the first one is taken. Otherwise,
        /// when there are two or more equipments and at least one is not emergency, the first
        /// non-emergency one is taken. Otherwise the first in the list is used. Example: [A
        /// emergency SortNo 1, B non-emergency SortNo 2] gives B, and a single emergency equipment
        /// is still returned.
        /// </summary>
        private Equipment GetDefaultEquipment(Article article)
        {
            _logger.MethodCalled(nameof(GetDefaultEquipment));

            try
            {
                if (article.Equipments.TrueForAll(e => e.SortNo == 0))
                {
                    // When all SortNo values are 0, this matches the first element of the list.
                    return article.Equipments.First(e => e.SortNo == 0);
                }

                // Exists runs before First, so First here always finds a match.
                if (article.Equipments.Count > 1 && article.Equipments.Exists(e => !IsEmergency(e, article)))
                {
                    return article.Equipments.First(e => !IsEmergency(e, article));
                }

                return article.Equipments[0];
            }
            finally
            {
                _logger.MethodFinished(nameof(GetDefaultEquipment));
            }
        }

        /// <summary>
        /// An equipment is emergency when the Leo whose NodeId equals its LeoId is marked so. An
        /// article without Leos counts as non-emergency.
        /// </summary>
        private bool IsEmergency(Equipment equipment, Article article)
        {
            _logger.MethodCalled(nameof(IsEmergency));

            try
            {
                if (article.Leos.Any())
                {
                    // First throws InvalidOperationException if Leos exist but none has this
                    // NodeId; that exception propagates to the caller.
                    var leo = article.Leos.First(l => l.NodeId == equipment.LeoId);
                    return leo.IsEmergency;
                }

                return false;
            }
            finally
            {
                _logger.MethodFinished(nameof(IsEmergency));
            }
        }

        /// <summary>
        /// Returns the equipment's first lamp, or null when it has none; callers use null-safe
        /// access on the result.
        /// </summary>
        private Lamp GetLampFromEquipment(Equipment equipment)
        {
            _logger.MethodCalled(nameof(GetLampFromEquipment));

            try
            {
                if (equipment.Lamps.Any())
                {
                    return equipment.Lamps[0];
                }

                return null;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetLampFromEquipment));
            }
        }

        private void LoadAdditionalDcs(Dictionary<string, string> details, Article article)
        {
            _logger.MethodCalled(nameof(LoadAdditionalDcs));

            try
            {
                // Light distribution 
                if (article.DCLightDistribution.Exists(l => l != null))
                {
                    AddDetail(details, Translations.LightDistribution, string.Join(", ", article.DCLightDistribution.Select(x => x.Value)));
                }

                // Controllability 
                if (article.DCControlable.Any())
                {
                    // All controllability values are listed in stored order.
                    AddDetail(details, Translations.Controllability,
                        string.Join(", ", article.DCControlable.Select(x => x.Value)));
                }
            }
            finally
            {
                _logger.MethodFinished(nameof(LoadAdditionalDcs));
            }
        }

        private void LoadSafetyInfo(Dictionary<string, string> details, Article article)
        {
            _logger.MethodCalled(nameof(LoadSafetyInfo));

            try
            {
                // IP Code (e.g. IP65)
                if (article.DCProtection.Any())
                {
                    // Only the first protection class is used. Its text is lowercased, every "ip"
                    // is removed and the rest is trimmed, then the localized prefix is added.
                    // Example: "IP65" becomes "65" after the prefix.
                    AddDetail(details, Translations.IpCode,
                        Translations.Ip + article.DCProtection[0].Value.ToLower().Replace("ip", "").Trim());
                }

                // IK Impact Protection Rating
                if (!string.IsNullOrWhiteSpace(article.IkRating))
                {
                    // Same normalisation with "ik": "IK08" leaves "08", which keeps its leading
                    // zero, after the localized prefix.
                    AddDetail(details, Translations.IkImpactProtectionRating,
                        Translations.Ik + article.IkRating.ToLower().Replace("ik", "").Trim());
                }

                // Labelling
                if (article.LSLabel.Any())
                {
                    // Every label value is listed, joined with ", ".
                    AddDetail(details, Translations.Labelling,
                        string.Join(", ", article.LSLabel.Select(l => l.Value)));
                }
            }
            finally
            {
                _logger.MethodFinished(nameof(LoadSafetyInfo));
            }
        }

        private void LoadEmergencyInfo(Dictionary<string, string> details, Article article)
        {
            _logger.MethodCalled(nameof(LoadEmergencyInfo));

            try
            {
                // Emergency Lighting
                if (article.Leos.Any() && article.Leos.TrueForAll(l => l.IsEmergency))
                {
                    AddDetail(details, Translations.EmergencyLighting, Translations.EmergencyLightingOnly);
                }
                else if (article.Leos.Exists(l => l.IsEmergency))
                {
                    // Reached when at least one Leo is emergency but not all of them are.
                    AddDetail(details, Translations.EmergencyLighting, Translations.EmergencyLightingCombined);
                }
                else
                {
                    // Also reached when the article has no Leos, so every result has an emergency
                    // lighting row.
                    AddDetail(details, Translations.EmergencyLighting, Translations.NoEmergencyLighting);
                }

                // Emergency Power Supply
                if (article.Leos.Exists(l => l.IsEmergency) &&
                    article.EmergencyPowerSupply.Any())
                {
                    AddDetail(details, Translations.EmergencyPowerSupply,
                        string.Join(", ", article.EmergencyPowerSupply));
                }
            }
            finally
            {
                _logger.MethodFinished(nameof(LoadEmergencyInfo));
            }
        }

        /// <summary>
        /// The first value stored under a key wins and later ones are dropped silently.
        /// Dictionary.Add alone would throw on a duplicate key and abort the whole detail build.
        /// </summary>
        private void AddDetail(Dictionary<string, string> details, string key, string value)
        {
            _logger.MethodCalled(nameof(AddDetail));

            try
            {
                if (!details.ContainsKey(key))
                {
                    details.Add(key, value);
                }
            }
            finally
            {
                _logger.MethodFinished(nameof(AddDetail));
            }
        }

        /// <summary>
        /// Measured sizes take priority over the preformatted text. A positive Height × Diameter
        /// product selects the cylinder form, and a positive Height × Length × Width product
        /// selects the box form. When both hold, the cylinder form wins, because FormatDimensions
        /// receives isCylinder.
        /// </summary>
        internal string GetDimensions(Article article)
        {
            _logger.MethodCalled(nameof(GetDimensions));

            try
            {
                // Calculate volumes
                bool isCylinder = article.Height * article.Diameter > 0;
                bool isRectangular = article.Height * article.Length * article.Width > 0;

                if (isCylinder || isRectangular)
                {
                    // The isCylinder argument decides which measurements are printed.
                    return FormatDimensions(article, isCylinder);
                }

                // Fallback to pre-formatted dimensions
                return GetPreformatedDimensions(article);
            }
            finally
            {
                _logger.MethodFinished(nameof(GetDimensions));
            }
        }

        private string FormatDimensions(Article article, bool isCylinder)
        {
            _logger.MethodCalled(nameof(FormatDimensions));

            try
            {
                string result;

                if (isCylinder)
                {
                    // The diameter is printed twice, for width and depth. Values are multiplied by
                    // 1000 to match the millimetre unit and rounded with F0. Example: Diameter 0.2
                    // and Height 0.05 give "200x200x50" plus the unit.
                    result = $"{article.Diameter * 1000:F0}x{article.Diameter * 1000:F0}x{article.Height * 1000:F0} {Translations.MillimeterUnit}";
                }
                else
                {
                    // Example: Length 1.2, Width 0.3, Height 0.07 give "1200x300x70" plus the
                    // unit.
                    result = $"{article.Length * 1000:F0}x{article.Width * 1000:F0}x{article.Height * 1000:F0} {Translations.MillimeterUnit}";
                }

                return result;
            }
            finally
            {
                _logger.MethodFinished(nameof(FormatDimensions));
            }
        }

        private string GetPreformatedDimensions(Article article)
        {
            _logger.MethodCalled(nameof(GetPreformatedDimensions));

            try
            {
                // This string is used as-is and is not scaled.
                bool hasValidDimensions = !string.IsNullOrWhiteSpace(article.FirstDataItemWithLeoSizeInMillimeter);

                // Both operands are plain booleans, so the non-short-circuit & gives the same
                // result as &&. The text is used only when the article has exactly one data item.
                if (article.NrDataItems == 1 & hasValidDimensions)
                {
                    return article.FirstDataItemWithLeoSizeInMillimeter + " " + Translations.MillimeterUnit;
                }

                // An empty result tells GetDimensions' caller to add no dimensions row.
                return string.Empty;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetPreformatedDimensions));
            }
        }

        /// <summary>
        /// The cylinder form is checked first and needs a diameter and a depth; the rectangular
        /// form needs length, width and depth. Returns empty when neither is complete.
        /// </summary>
        private string GetInstallationDimensions(Article article)
        {
            _logger.MethodCalled(nameof(GetInstallationDimensions));

            try
            {
                // Installation dimensions for cylinder
                if (article is { InstallationDiameter: > 0, InstallationDepth: > 0 })
                {
                    // The diameter is repeated for both horizontal sides. Example: diameter 0.15
                    // and depth 0.1 give "150x150x100" plus the unit.
                    return $"{article.InstallationDiameter * 1000:F0}x{article.InstallationDiameter * 1000:F0}x{article.InstallationDepth * 1000:F0} {Translations.MillimeterUnit}";
                }

                // Installation dimensions for rectangular range
                if (article is { InstallationLength: > 0, InstallationWidth: > 0, InstallationDepth: > 0 })
                {
                    return $"{article.InstallationLength * 1000:F0}x{article.InstallationWidth * 1000:F0}x{article.InstallationDepth * 1000:F0} {Translations.MillimeterUnit}";
                }

                return string.Empty;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetInstallationDimensions));
            }
        }

        internal string CalculateEfficacy(double flux, double power)
        {
            try
            {
                _logger.MethodCalled(nameof(CalculateEfficacy));
                // The division is in double arithmetic, so a zero power would give Infinity or NaN
                // rather than an exception; the caller in this class checks Power > 0 first.
                // Math.Round rounds midpoints to even by default: 125.25 becomes 125.2.
                double luminousEfficiency = Math.Round(flux / power, 1);
                // InvariantCulture always uses "." as the separator, unlike the culture-dependent
                // weight and power texts.
                return luminousEfficiency.ToString(CultureInfo.InvariantCulture);
            }
            finally
            {
                _logger.MethodFinished(nameof(CalculateEfficacy));
            }

        }

        /// <inheritdoc />
        public virtual string GetCct(Article article)
        {
            try
            {
                _logger.MethodCalled(nameof(GetCct));

                // Check if any module is defined (adjustable CCT)
                if (article?.Modules is { Count: > 0 })
                {
                    return Translations.ColourAdjustable;
                }

                // Get CCT from lamp in default equipment
                if (article?.Equipments?.FirstOrDefault()?.Lamps is { Count: > 0 })
                {
                    var equipment = GetDefaultEquipment(article);
                    var cct = GetLampFromEquipment(equipment)?.ColorTemperature;
                    // The temperature is kept only if it parses as a positive integer. "3000" is
                    // returned as-is; "3000K", "0" or null all lead to an empty string.
                    if (int.TryParse(cct, out var intValue) && intValue > 0)
                    {
                        return cct;
                    }
                }

                return string.Empty;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetCct));
            }
        }
    }
}
