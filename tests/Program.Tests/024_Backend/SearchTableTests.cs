/*
 * Builds a throwaway catalogue tree in a temporary folder and checks two things: that
 * SearchTableLocator finds each catalogue's search table and label, and that the article reader
 * parses the tables it points to. Two layouts are covered: a catalogue folder holding its files
 * directly, and one whose DataVersion file names the subfolder with the current data. Search
 * tables may be zipped or plain XML, and a language without its own table falls back to 2057. The
 * last test shows a malformed table reported through the OnError event rather than thrown from
 * ReadArticles.
 */
using System.IO.Compression;
using Dial.PlugInComponents;
using Dial.PlugIns.Backend.PathFinding;
using Dial.PlugIns.Models.Enums;
using Xunit;

namespace Program.Tests.Backend;

public class SearchTableTests : IDisposable
{
    /// <summary>
    /// Each test gets its own temporary directory, created at construction and deleted recursively
    /// in Dispose.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("catalogues").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Creates any missing parent folders, writes the text and returns the full path, so callers
    /// can pass it on.
    /// </summary>
    private string Write(string relativePath, string content)
    {
        var path = Path.Combine(_root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public void SearchTablesAreLocatedInTheCatalogueTreeAndRead()
    {
        // Indoor: offline catalogue, search table only in the 2057 fallback language, zipped.
        Write("Indoor/Catalogue.dxb", "");
        // The label is taken for the requested language 1031 when present, otherwise from the 0
        // entry, as the Outdoor label shows.
        Write("Indoor/DatabaseInfo.json", "{ \"InternalName\": \"Indoor\", \"DatabaseLabel\": { \"0\": \"Indoor\", \"1031\": \"Innenleuchten\" } }");
        // The zip archive has no extension, the same name a plain table would have, and holds the
        // sample XML.
        using (var zip = ZipFile.Open(Path.Combine(_root, "Indoor", "SearchTable(2057)"), ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(SampleCatalogue.DataFile("SearchTable.xml"), "SearchTable.xml");
        }
        // Outdoor: online catalogue, data version 3 in its subfolder, plain XML.
        Write("Outdoor/DataVersion", "3");
        Write("Outdoor/3/DatabaseInfo.json", "{ \"InternalName\": \"Outdoor\", \"DatabaseLabel\": { \"0\": \"Outdoor\" } }");
        Write("Outdoor/3/SearchTable(1031)", "<SearchTable Database=\"Outdoor\"><Article NodeId=\"1\" Name=\"Bollard\" /></SearchTable>");
        // Not a catalogue.
        Write("Logs/app.log", "");

        var locator = new SearchTableLocator(SampleCatalogue.Logs, SampleCatalogue.Source);
        // Results are sorted by internal name because directory enumeration order is not
        // guaranteed.
        var tables = locator.GetSearchTablePaths(_root, 1031, SearchTableFileFormats.Unknown)
            .OrderBy(t => t.DatabaseInternalName).ToList();

        Assert.Equal(["Indoor", "Outdoor"], tables.Select(t => t.DatabaseInternalName));
        Assert.Equal(["Innenleuchten", "Outdoor"], tables.Select(t => t.DatabaseLabel));
        Assert.Equal(Path.Combine(_root, "Indoor", "SearchTable(2057)"), tables[0].SearchTablePath);
        Assert.Equal(Path.Combine(_root, "Outdoor", "3", "SearchTable(1031)"), tables[1].SearchTablePath);

        var indoor = SampleCatalogue.ReadArticles(tables[0].SearchTablePath);
        Assert.Equal(["Downlight", "Linear pendant", "Exit sign"], indoor.Select(a => a.Name));
        var downlight = indoor[0];
        Assert.Equal("Indoor", downlight.Database.InternalName);
        Assert.Equal(0.2, downlight.Diameter);
        Assert.Equal("3000", Assert.Single(downlight.Lamps).ColorTemperature);
        Assert.Equal("Downlights", downlight.Groups["Group1"].Elements[1].Name);
        Assert.Equal("IP 44", Assert.Single(downlight.DCProtection).Value);
        // Regions keep the order they have in the table, Europe before Asia.
        Assert.Equal(["Europe", "Asia"], indoor[1].Regions.Select(r => r.Name));
        // The lamps of both equipments make up the article's lamps.
        Assert.Equal(2, indoor[1].Lamps.Count);

        var outdoor = SampleCatalogue.ReadArticles(tables[1].SearchTablePath);
        Assert.Equal("Outdoor", Assert.Single(outdoor).Database.InternalName);
    }

    [Fact]
    public void UnreadableSearchTableRaisesOnError()
    {
        // The file holds plain text, so XML parsing fails.
        var generator = new ArticleStructureGenerator(Write("SearchTable(1031).xml", "not a search table"));
        Exception error = null;
        var created = false;
        // Handlers are attached before ReadArticles, since the error and completion signals are
        // raised during that call.
        generator.OnError += exception => error = exception;
        generator.StructureCreated += () => created = true;

        // ReadArticles returns normally: the XmlException arrives only through OnError, and
        // StructureCreated never fires.
        generator.ReadArticles(true);

        Assert.IsType<System.Xml.XmlException>(error);
        Assert.False(created);
    }
}
