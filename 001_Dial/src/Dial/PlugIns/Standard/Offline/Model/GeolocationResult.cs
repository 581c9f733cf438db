/*
 * Carries one ISO 3166 alpha-2 country code, empty by default.
 */
namespace Dial.PlugIns.Standard.Offline.Model
{
    internal class GeolocationResult
    {
        public string Iso3166Alpha2 { get; set; } = string.Empty;
    }
}
