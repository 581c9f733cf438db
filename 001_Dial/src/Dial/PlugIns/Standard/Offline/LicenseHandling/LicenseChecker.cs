/*
 * Checks two start conditions through DcfFramework messages and shows the user a message for each
 * refusal. ManufacturerHasValidLicense sends a manufacturer-valid request and accepts only a
 * matching positive reply. CatalogueCanBeUsedInCurrentCountry finds the user's country, maps it to
 * a region flag through a fixed table, and asks whether the manufacturer's feature reply carries
 * that flag. Both turn every exception into false with the same message as a refusal, so callers
 * only ever get a bool, and a country found by geolocation is kept in the user settings.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;
using DcfCommunication;
using DcfCommunication.Abstracts;
using Dial.Communication.Net.FlagTypes;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions;
using Dial.PlugIns.Standard.Offline.Model;
using Dial.PlugInComponents.Translations;
using LuminaireDataTools.Impl;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Standard.Offline.LicenseHandling
{
    /// <summary>
    /// Asks the design program whether the manufacturer's membership is valid and whether it covers
    /// the world region of the user's country. Each refusal is shown to the user.
    /// </summary>
    public class LicenseChecker : ILicenseChecker
    {
        /// <summary>
        /// Queried by GetUserCountry with a five-second timeout; its JSON answer is read into
        /// GeolocationResult.
        /// </summary>
        private const string GeolocationAddress = "https://geolocation.example/country";

        /// <summary>
        /// The world region flags a manufacturer holds, each with the ISO 3166-1 alpha-2 codes of
        /// its countries.
        /// </summary>
        private static readonly Dictionary<string, string> CountriesOfRegionFlag = new()
        {
            [FlagTypes.HasEurope] = "AD AL AT AX BA BE BG BY CH CY CZ DE DK EE ES FI FO FR GB GG GI GR HR HU IE IM IS IT JE LI LT LU LV MC MD ME MK MT NL NO PL PT RO RS RU SE SI SJ SK SM UA VA XK",
            [FlagTypes.HasChina] = "CN HK MO",
            [FlagTypes.HasAsiaWithoutChina] = "AE AF AM AZ BD BH BN BT CC CX GE ID IL IN IO IQ IR JO JP KG KH KP KR KW KZ LA LB LK MM MN MV MY NP OM PH PK PS QA SA SG SY TH TJ TL TM TR TW UZ VN YE",
            [FlagTypes.HasAfrica] = "AO BF BI BJ BW CD CF CG CI CM CV DJ DZ EG EH ER ET GA GH GM GN GQ GW KE KM LR LS LY MA MG ML MR MU MW MZ NA NE NG RE RW SC SD SH SL SN SO SS ST SZ TD TG TN TZ UG YT ZA ZM ZW",
            [FlagTypes.HasNorthAmerica] = "BM CA GL PM UM US",
            [FlagTypes.HasLatinAmerica] = "AG AI AR AW BB BL BO BQ BR BS BZ CL CO CR CU CW DM DO EC FK GD GF GP GT GY HN HT JM KN KY LC MF MQ MS MX NI PA PE PR PY SR SV SX TC TT UY VC VE VG VI",
            [FlagTypes.HasOceania] = "AS AU CK FJ FM GU KI MH MP NC NF NR NU NZ PF PG PN PW SB TK TO TV VU WF WS",
        };

        private readonly IMessageBoxService _messageBoxService;
        private readonly IDatahubTelemetryProvider _telemetryProvider;
        private readonly LocalizedConfiguration _config;
        private readonly ILogger _logger;
        /// <summary>
        /// Not passed in: always DcfFramework.DefaultInstance.
        /// </summary>
        private readonly IDcfFramework _dcfFramework;

        public LicenseChecker(IMessageBoxService messageBoxService, IDatahubTelemetryProvider telemetryProvider, LocalizedConfiguration config)
        {
            _messageBoxService = messageBoxService;
            _telemetryProvider = telemetryProvider;
            _config = config;
            _logger = telemetryProvider.CreateLogger<LicenseChecker>();
            _dcfFramework = DcfFramework.DefaultInstance;
        }

        public bool ManufacturerHasValidLicense()
        {
            try
            {
                _logger.MethodCalled();
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(ManufacturerHasValidLicense), ActivityKind.Internal);

                var manufacturer = GetManufacturerName();
                // The name is resolved once and used both in the request and to match the reply.
                var request = _dcfFramework.CreateMessageForManufValidRequest(manufacturer);
                // Only a reply about this manufacturer that carries Valid set to true counts.
                var valid = _dcfFramework.SendMessageWithReply(request, reply =>
                    reply != null &&
                    reply.TryGetPart(KnownMessageParts.ManufacturerName, out var part) && part != null &&
                    part.TryGetString(out var name) && string.Equals(name, manufacturer, StringComparison.Ordinal) &&
                    part.TryGetBoolPart(KnownMessageParts.Valid, out var isValid) && isValid);

                // A missing, unrelated or negative reply all end here with the message of an
                // expired membership.
                if (!valid)
                {
                    _logger.LogWarning("The manufacturer {Manufacturer} has no valid licence", manufacturer);
                    _messageBoxService.Show(Translations.MembershipSilverExpiredText, Translations.MembershipExpiredTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return valid;
            }
            catch (Exception ex)
            {
                // A communication failure is reported to the user exactly like an expired
                // membership.
                _logger.UnhandledException(ex);
                _messageBoxService.Show(Translations.MembershipSilverExpiredText, Translations.MembershipExpiredTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        public bool CatalogueCanBeUsedInCurrentCountry()
        {
            try
            {
                _logger.MethodCalled();
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(CatalogueCanBeUsedInCurrentCountry), ActivityKind.Internal);

                // May block for up to the five-second HTTP timeout while the geolocation service
                // is asked.
                var country = GetUserCountry();
                // FirstOrDefault on the dictionary yields a default pair when no value lists the
                // country, so regionFlag is then null; DE gives HasEurope and HK gives HasChina.
                var regionFlag = CountriesOfRegionFlag.FirstOrDefault(x => x.Value.Split(' ').Contains(country)).Key;
                var manufacturer = GetManufacturerName();

                // A country of no known region can not be covered by any flag.
                var canBeUsed = regionFlag != null && _dcfFramework.SendMessageWithReply(_dcfFramework.CreateMessageForManufFeatureRequest(manufacturer), reply =>
                    reply != null &&
                    reply.GetParts(KnownMessageParts.ManufacturerName)
                        .Where(p => p.TryGetString(out var name) && string.Equals(name, manufacturer, StringComparison.Ordinal))
                        .Any(p => p.GetStrings(KnownMessageParts.Flag).Exists(flag => string.Equals(flag, regionFlag, StringComparison.Ordinal))));

                if (!canBeUsed)
                {
                    _logger.LogWarning("The catalogue of {Manufacturer} can not be used in {Country}", manufacturer, country);
                    // An unknown country and a missing flag show the same refusal.
                    _messageBoxService.Show(Translations.CannotUseCatalogueInYourCountry, Translations.CatalogueCantBeStarted, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return canBeUsed;
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
                _messageBoxService.Show(Translations.CannotUseCatalogueInYourCountry, Translations.CatalogueCantBeStarted, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        private string GetManufacturerName()
        {
            // The configured ManufacturerOpkName goes through PluginHelper first; both checks send
            // and match the name it returns.
            return PluginHelper.DefaultInstance.GetCorrectManufacturerName(_config.ManufacturerOpkName);
        }

        /// <summary>
        /// The country the geolocation service names, remembered for the next start. Without an
        /// answer the remembered country is taken, else the country of the system's region.
        /// </summary>
        private string GetUserCountry()
        {
            try
            {
                // A client per call, disposed afterwards; the synchronous wait blocks the calling
                // thread for up to five seconds.
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                var json = client.GetStringAsync(GeolocationAddress).GetAwaiter().GetResult();
                var result = JsonSerializer.Deserialize<GeolocationResult>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                // A blank or missing code leaves the stored country unchanged; a found one is
                // stored upper case, so de becomes DE and matches the table.
                if (!string.IsNullOrWhiteSpace(result?.Iso3166Alpha2))
                {
                    Properties.Settings.Default.LastUserCountry = result.Iso3166Alpha2.ToUpperInvariant();
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                // Network, timeout and JSON errors are only logged, and the fallbacks below apply.
                _logger.LogWarning(ex, "The geolocation service did not answer");
            }

            // The setting is read back even after a successful request, so the new code is
            // returned through it; if nothing was ever stored, RegionInfo.CurrentRegion decides.
            return !string.IsNullOrWhiteSpace(Properties.Settings.Default.LastUserCountry)
                ? Properties.Settings.Default.LastUserCountry
                : RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }
    }
}
