/*
 * Tests how ConfigurationReader turns JSON bytes into a raw configuration and then localizes it
 * for one language code, falling back to 2057 for texts the requested language lacks. It also
 * checks which missing entries make either step throw.
 */
using System.Text;
using Dial.PlugIns.Backend.Configuration;
using Dial.PlugIns.Models.Exceptions;
using Xunit;

namespace Program.Tests.Backend;

public class ConfigurationTests
{
    [Fact]
    public void ConfigurationIsReadAndLocalized()
    {
        var reader = new ConfigurationReader();
        var raw = reader.ReadConfiguration(SampleCatalogue.DataFile("Configuration.json"));

        // Texts are picked for 1031, an unset group name becomes an empty string, and numbers such
        // as the header height and the language list pass through.
        var german = reader.LocalizeConfiguration(raw, 1031);
        Assert.Equal("Beispiel Leuchten", german.ManufacturerDisplayName);
        Assert.Equal("https://example.com/de", german.WebsiteLink);
        Assert.Equal("Families", german.Group1DisplayName);
        Assert.Equal(string.Empty, german.Group2DisplayName);
        Assert.Equal(80, german.HeaderHeight);
        Assert.Equal([2057, 1031], german.SupportedLanguages);

        // French is not configured: the texts fall back to 2057.
        Assert.Equal("Sample Lighting", reader.LocalizeConfiguration(raw, 1036).ManufacturerDisplayName);
    }

    [Fact]
    public void MissingLanguagesAndMandatoryTextsAreRejected()
    {
        var reader = new ConfigurationReader();
        // This JSON lacks the languages and the mandatory display texts, so reading alone already
        // throws.
        Assert.Throws<ConfigurationFieldMissingException>(() =>
            reader.ReadConfiguration(Encoding.UTF8.GetBytes("{ \"ManufacturerOpkName\": \"SAMPLE\" }")));

        var raw = reader.ReadConfiguration(Encoding.UTF8.GetBytes(
            "{ \"SupportedLanguages\": [1031], \"ManufacturerDisplayName\": { \"1036\": \"Luminaires\" } }"));
        // Reading succeeds, but the display name has neither 1031 nor the 2057 fallback, so
        // localizing throws LanguageMissingException.
        Assert.Throws<LanguageMissingException>(() => reader.LocalizeConfiguration(raw, 1031));
    }
}
