using Dial.PlugInComponents.Translations;
using Xunit;

namespace Program.Tests.Translations;

public class TranslationsTests
{
    [Fact]
    public void TextIsReadFromTheEmbeddedResource()
    {
        Assert.Equal("Article number", Dial.PlugInComponents.Translations.Translations.ArticleNumber);
    }
}
