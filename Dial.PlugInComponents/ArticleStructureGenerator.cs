using System.Collections.Concurrent;
using System.IO.Compression;
using System.Xml.Linq;
using Dial.PlugInComponents.Model;
using SearchTableWorksModel;

namespace Dial.PlugInComponents;

/// <summary>
/// Reads a catalogue's search table into <see cref="Article"/>s and <see cref="Region"/>s.
/// <para>
/// A search table is one XML document, stored as it is (SearchTable(lcid).xml) or as the only
/// .xml entry of a zip archive (SearchTable(lcid).zip); the form is told by the content, so a
/// file without extension is read too. Every scalar property is an attribute named like the
/// property, every list entry a child element named like the list; numbers use '.' as decimal
/// point, sizes are metres:
/// <code>
/// &lt;SearchTable Database="Indoor"&gt;
///   &lt;Region Id="1" Name="Europe" /&gt;
///   &lt;Article NodeId="10" Name="Downlight" Number="DL-1" Power="12" Diameter="0.2" ...&gt;
///     &lt;Region Id="1" /&gt;
///     &lt;Leo NodeId="100" IsEmergency="false" /&gt;
///     &lt;Equipment SortNo="0" LeoId="100"&gt;&lt;Lamp Socket="GU10" ColorTemperature="3000" ... /&gt;&lt;/Equipment&gt;
///     &lt;Module TotalLoad="20"&gt;&lt;Channel&gt;&lt;Lamp ... /&gt;&lt;/Channel&gt;&lt;/Module&gt;
///     &lt;Group Key="Group1"&gt;&lt;Element Id="1" Name="Downlights" SortNo="1" /&gt;&lt;/Group&gt;
///     &lt;DCShape Id="2" Value="Round" /&gt; (likewise DCMountingPlace, DCAdjustability,
///       DCLightDistribution, DCControlable, DCProtection, LSLabel, Application)
///     &lt;MountingType&gt;Recessed&lt;/MountingType&gt; (likewise Lor, EmergencyPowerSupply,
///       LumDistType, ProductTypeName)
///   &lt;/Article&gt;
/// &lt;/SearchTable&gt;
/// </code>
/// Article.Lamps holds the lamps of all equipments.
/// </para>
/// </summary>
public class ArticleStructureGenerator
{
    private readonly string _searchTablePath;

    public ArticleStructureGenerator(string searchTablePath)
    {
        _searchTablePath = searchTablePath;
    }

    /// <summary>
    /// Raised once all articles have been read.
    /// </summary>
    public event Action StructureCreated;

    /// <summary>
    /// Raised instead of <see cref="StructureCreated"/> when the search table cannot be read.
    /// </summary>
    public event Action<Exception> OnError;

    /// <summary>
    /// The articles by NodeId.
    /// </summary>
    public ConcurrentDictionary<int, Article> Articles { get; } = new();

    /// <summary>
    /// The regions by Id.
    /// </summary>
    public ConcurrentDictionary<int, Region> Regions { get; } = new();

    /// <summary>
    /// Reads the search table before returning when readBeforeReturning is true, else on a
    /// thread-pool thread.
    /// </summary>
    public void ReadArticles(bool readBeforeReturning)
    {
        if (readBeforeReturning)
        {
            Read();
        }
        else
        {
            Task.Run(Read);
        }
    }

    private void Read()
    {
        try
        {
            var root = LoadDocument().Root;
            var database = new DatabaseInfo { InternalName = (string)root.Attribute("Database") ?? string.Empty };

            foreach (var element in root.Elements("Region"))
            {
                var region = new Region { Id = ReadInt(element, "Id"), Name = (string)element.Attribute("Name") };
                Regions[region.Id] = region;
            }

            foreach (var element in root.Elements("Article"))
            {
                var article = ReadArticle(element, database);
                Articles[article.NodeId] = article;
            }
        }
        catch (Exception exception)
        {
            OnError?.Invoke(exception);
            return;
        }

        StructureCreated?.Invoke();
    }

    private XDocument LoadDocument()
    {
        using var stream = File.OpenRead(_searchTablePath);
        // A zip archive starts with "PK".
        var isZip = stream.ReadByte() == 'P' && stream.ReadByte() == 'K';
        stream.Position = 0;
        if (!isZip)
        {
            return XDocument.Load(stream);
        }

        using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
        var entry = archive.Entries.FirstOrDefault(e => e.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidDataException("The search table archive " + _searchTablePath + " holds no .xml entry");
        using var entryStream = entry.Open();
        return XDocument.Load(entryStream);
    }

    private Article ReadArticle(XElement element, DatabaseInfo database)
    {
        var article = new Article
        {
            Database = database,
            NodeId = ReadInt(element, "NodeId"),
            UpdateGuid = (string)element.Attribute("UpdateGuid"),
            Name = (string)element.Attribute("Name"),
            Number = (string)element.Attribute("Number"),
            DescriptionText = (string)element.Attribute("DescriptionText"),
            SortNo = ReadInt(element, "SortNo"),
            Picture = ReadInt(element, "Picture"),
            Ldc = ReadInt(element, "Ldc"),
            Power = ReadDouble(element, "Power"),
            Flux = ReadDouble(element, "Flux"),
            TotalFlux = ReadDouble(element, "TotalFlux"),
            Length = ReadDouble(element, "Length"),
            Width = ReadDouble(element, "Width"),
            Height = ReadDouble(element, "Height"),
            Diameter = ReadDouble(element, "Diameter"),
            InstallationLength = ReadDouble(element, "InstallationLength"),
            InstallationWidth = ReadDouble(element, "InstallationWidth"),
            InstallationDepth = ReadDouble(element, "InstallationDepth"),
            InstallationDiameter = ReadDouble(element, "InstallationDiameter"),
            Weight = ReadDouble(element, "Weight"),
            Tiltable = (bool?)element.Attribute("Tiltable") ?? false,
            MaxTiltAngle = ReadDouble(element, "MaxTiltAngle"),
            NominalVoltage = (string)element.Attribute("NominalVoltage"),
            IkRating = (string)element.Attribute("IkRating"),
            TemperatureFrom = ReadDouble(element, "TemperatureFrom"),
            TemperatureTo = ReadDouble(element, "TemperatureTo"),
            NrLamps = ReadInt(element, "NrLamps"),
            NrDataItems = ReadInt(element, "NrDataItems"),
            FirstDataItemWithLeoSizeInMillimeter = (string)element.Attribute("FirstDataItemWithLeoSizeInMillimeter"),
            Leos = element.Elements("Leo").Select(e => new Leo { NodeId = ReadInt(e, "NodeId"), IsEmergency = (bool?)e.Attribute("IsEmergency") ?? false }).ToList(),
            Equipments = element.Elements("Equipment").Select(e => new Equipment
            {
                SortNo = ReadInt(e, "SortNo"),
                LeoId = ReadInt(e, "LeoId"),
                Lamps = e.Elements("Lamp").Select(ReadLamp).ToList()
            }).ToList(),
            Modules = element.Elements("Module").Select(e => new Module
            {
                TotalLoad = ReadDouble(e, "TotalLoad"),
                Channels = e.Elements("Channel").Select(c => new Channel { Lamp = ReadLamp(c.Element("Lamp")) }).ToList()
            }).ToList(),
            DCMountingPlace = ReadDcValues(element, "DCMountingPlace"),
            DCShape = ReadDcValues(element, "DCShape"),
            DCAdjustability = ReadDcValues(element, "DCAdjustability"),
            DCLightDistribution = ReadDcValues(element, "DCLightDistribution"),
            DCControlable = ReadDcValues(element, "DCControlable"),
            DCProtection = ReadDcValues(element, "DCProtection"),
            LSLabel = ReadDcValues(element, "LSLabel"),
            Application = ReadDcValues(element, "Application"),
            MountingTypes = element.Elements("MountingType").Select(e => new MountingTypeInfo { MountingType = e.Value }).ToList(),
            Lor = element.Elements("Lor").Select(e => (double)e).ToList(),
            EmergencyPowerSupply = element.Elements("EmergencyPowerSupply").Select(e => e.Value).ToList(),
            LumDistType = element.Elements("LumDistType").Select(e => e.Value).ToList(),
            ProductTypeName = element.Elements("ProductTypeName").Select(e => e.Value).ToList()
        };
        article.Lamps = article.Equipments.SelectMany(e => e.Lamps).ToList();

        foreach (var group in element.Elements("Group"))
        {
            article.Groups[(string)group.Attribute("Key")] = new Group
            {
                Elements = group.Elements("Element").ToDictionary(
                    e => ReadInt(e, "Id"),
                    e => new GroupElement { Name = (string)e.Attribute("Name"), SortNo = ReadInt(e, "SortNo") })
            };
        }

        // An article names its regions by Id; each region learns the articles sold in it.
        foreach (var regionReference in element.Elements("Region"))
        {
            var region = Regions[ReadInt(regionReference, "Id")];
            region.UsedInArticles.Add(article.NodeId);
            article.Regions.Add(region);
        }

        return article;
    }

    private static Lamp ReadLamp(XElement element)
    {
        return new Lamp
        {
            Socket = (string)element.Attribute("Socket"),
            DCLampType = (string)element.Attribute("DCLampType"),
            ColorIndex = ReadInt(element, "ColorIndex"),
            ColorTemperature = (string)element.Attribute("ColorTemperature"),
            Color = (string)element.Attribute("Color"),
            Flux = ReadDouble(element, "Flux"),
            Power = ReadDouble(element, "Power")
        };
    }

    private static List<DcValue> ReadDcValues(XElement article, string name)
    {
        return article.Elements(name).Select(e => new DcValue { Id = ReadInt(e, "Id"), Value = (string)e.Attribute("Value") }).ToList();
    }

    /// <summary>
    /// A missing attribute reads as 0.
    /// </summary>
    private static int ReadInt(XElement element, string name)
    {
        return (int?)element.Attribute(name) ?? 0;
    }

    private static double ReadDouble(XElement element, string name)
    {
        return (double?)element.Attribute(name) ?? 0;
    }
}
