// Stand-in for the design program's luminaire-data library (UnifiedLuminaireDataTools.Impl): the
// ULD product model. A ULD is written as an XML document (root UnifiedLuminaireData) and read back
// from it; an SLD is an XML document with root SLD.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.LampData;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;
using UnifiedLuminaireDataTools.Abstract.Sld;
using UnifiedLuminaireDataTools.Impl.DataItem;
using UnifiedLuminaireDataTools.Impl.LightEmittingObj;
using UnifiedLuminaireDataTools.Impl.Photometry;

namespace UnifiedLuminaireDataTools.Impl
{
    public class UldProduct : IUldProduct
    {
        internal const string Root = "UnifiedLuminaireData";

        public UldCreatorFlag CreatorFlag { get; set; }
        public string Manufacturer { get; set; }
        public int ArticleId { get; set; }
        public IList<IUldDataItem> DataItems { get; } = new List<IUldDataItem>();
        public IDictionary<string, string> UserProperties { get; } = new SortedDictionary<string, string>();
        public IList<UldFilter> Filters { get; } = new List<UldFilter>();
        public IList<UldFilterRelation> FilterRelations { get; } = new List<UldFilterRelation>();

        public bool IsFileReadable(string file) => File.Exists(file) && IsFileReadable(File.ReadAllBytes(file));

        public bool IsFileReadable(byte[] data) => Xml.RootName(data) == Root;

        public void LoadFile(string file) => LoadFile(File.ReadAllBytes(file));

        /// <summary>
        /// Replaces the product's data with the document's.
        /// </summary>
        public void LoadFile(byte[] data)
        {
            XElement root = Xml.Load(data, Root);
            Manufacturer = (string)root.Attribute(nameof(Manufacturer));
            ArticleId = (int?)root.Attribute(nameof(ArticleId)) ?? 0;
            DataItems.Clear();
            foreach (XElement item in root.Elements("DataItem"))
            {
                var dataItem = new UldDataItem(this);
                dataItem.Read(item);
                DataItems.Add(dataItem);
            }

            UserProperties.Clear();
            foreach (XElement property in root.Elements("UserProperty"))
                UserProperties[(string)property.Attribute("Name")] = (string)property.Attribute("Value");

            Filters.Clear();
            foreach (XElement element in root.Elements("Filter"))
            {
                var filter = new UldFilter
                {
                    Id = (int?)element.Attribute("Id") ?? 0,
                    SpectrumName = (string)element.Attribute("SpectrumName"),
                    SpectrumType = (int?)element.Attribute("SpectrumType") ?? 0,
                    Spectrum = Xml.Numbers(element, "Spectrum")
                };
                foreach (XElement text in element.Elements("Name"))
                    filter.Names[(int)text.Attribute("Language")] = text.Value;
                foreach (XElement text in element.Elements("Number"))
                    filter.Numbers[(int)text.Attribute("Language")] = text.Value;
                Filters.Add(filter);
            }

            FilterRelations.Clear();
            foreach (XElement element in root.Elements("FilterRelation"))
            {
                var relation = new UldFilterRelation { Id = (int?)element.Attribute("Id") ?? 0, LeoId = (int?)element.Attribute("LeoId") ?? 0 };
                foreach (double id in Xml.Numbers(element, "FilterIds") ?? new double[0])
                    relation.FilterIds.Add((int)id);
                FilterRelations.Add(relation);
            }
        }

        public byte[] SaveToArray()
        {
            var root = new XElement(Root, Xml.Attribute(nameof(Manufacturer), Manufacturer), Xml.Attribute(nameof(ArticleId), ArticleId),
                DataItems.Select(d => ((UldDataItem)d).Write()),
                UserProperties.Select(p => new XElement("UserProperty", Xml.Attribute("Name", p.Key), Xml.Attribute("Value", p.Value))),
                Filters.Select(f => new XElement("Filter", Xml.Attribute("Id", f.Id), Xml.Attribute("SpectrumName", f.SpectrumName),
                    Xml.Attribute("SpectrumType", f.SpectrumType), Xml.Numbers("Spectrum", f.Spectrum),
                    f.Names.Select(n => new XElement("Name", Xml.Attribute("Language", n.Key), n.Value)),
                    f.Numbers.Select(n => new XElement("Number", Xml.Attribute("Language", n.Key), n.Value)))),
                FilterRelations.Select(r => new XElement("FilterRelation", Xml.Attribute("Id", r.Id), Xml.Attribute("LeoId", r.LeoId),
                    Xml.Numbers("FilterIds", r.FilterIds.Select(i => (double)i).ToArray()))));
            using (var stream = new MemoryStream())
            {
                new XDocument(root).Save(stream);
                return stream.ToArray();
            }
        }
    }

    internal static class Xml
    {
        public static string RootName(byte[] data)
        {
            try
            {
                using (var reader = XmlReader.Create(new MemoryStream(data)))
                {
                    reader.MoveToContent();
                    return reader.LocalName;
                }
            }
            catch (XmlException)
            {
                return null;
            }
        }

        public static XElement Load(byte[] data, string root)
        {
            XElement element = XDocument.Load(new MemoryStream(data)).Root;
            if (element.Name != root) throw new InvalidDataException("Not a " + root + " document: " + element.Name);
            return element;
        }

        public static XAttribute Attribute(string name, object value)
            => value == null ? null : new XAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));

        public static double Double(XElement element, string name) => (double?)element.Attribute(name) ?? 0;

        public static XAttribute Numbers(string name, double[] values)
            => values == null ? null : new XAttribute(name, string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture))));

        public static double[] Numbers(XElement element, string name)
            => ((string)element.Attribute(name))?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();

        public static XElement Vector(string name, UldVector vector)
            => new XElement(name, Attribute("X", vector.X), Attribute("Y", vector.Y), Attribute("Z", vector.Z));

        public static void Vector(XElement element, UldVector vector)
        {
            if (element == null) return;
            vector.X = Double(element, "X");
            vector.Y = Double(element, "Y");
            vector.Z = Double(element, "Z");
        }
    }
}

namespace UnifiedLuminaireDataTools.Impl.DataItem
{
    public class UldDataItem : IUldDataItem
    {
        public UldDataItem(IUldProduct product) => Product = product;

        public IUldProduct Product { get; }
        public Shape3dCodes Shape { get; set; }
        public UldVector Size { get; } = new UldVector();
        public IList<UldDataItemText> Texts { get; } = new List<UldDataItemText>();
        public IList<IUldLightEmittingObject> LightEmittingObjs { get; } = new List<IUldLightEmittingObject>();
        public IList<IUldDataItem> DataItems { get; } = new List<IUldDataItem>();

        internal XElement Write()
            => new XElement("DataItem", Xml.Attribute(nameof(Shape), Shape), Xml.Vector(nameof(Size), Size),
                Texts.Select(t => new XElement("Text", Xml.Attribute(nameof(t.Name), t.Name), Xml.Attribute(nameof(t.ArticleNo), t.ArticleNo))),
                LightEmittingObjs.Select(l => ((UldLightEmittingObject)l).Write()),
                DataItems.Select(d => ((UldDataItem)d).Write()));

        internal void Read(XElement element)
        {
            Shape = (Shape3dCodes)Enum.Parse(typeof(Shape3dCodes), (string)element.Attribute(nameof(Shape)) ?? nameof(Shape3dCodes.Undefined));
            Xml.Vector(element.Element(nameof(Size)), Size);
            foreach (XElement text in element.Elements("Text"))
                Texts.Add(new UldDataItemText { Name = (string)text.Attribute("Name"), ArticleNo = (string)text.Attribute("ArticleNo") });
            foreach (XElement leo in element.Elements("LightEmittingObj"))
            {
                var lightEmittingObject = new UldLightEmittingObject((bool?)leo.Attribute(nameof(IUldLightEmittingObject.IsEmergency)) ?? false, this);
                lightEmittingObject.Read(leo);
                LightEmittingObjs.Add(lightEmittingObject);
            }
            foreach (XElement item in element.Elements("DataItem"))
            {
                var dataItem = new UldDataItem(Product);
                dataItem.Read(item);
                DataItems.Add(dataItem);
            }
        }
    }
}

namespace UnifiedLuminaireDataTools.Impl.LightEmittingObj
{
    public class UldLampData : IUldLampData
    {
        public int NoLamps { get; set; }
        public IList<UldLampText> Texts { get; } = new List<UldLampText>();
        public double TotalFlux { get; set; }
        public string ColorIndex { get; set; }
        public double TotalLoad { get; set; }
    }

    public class UldLightEmittingObject : IUldLightEmittingObject
    {
        private IUldPhotometricObject _photometricObject;

        public UldLightEmittingObject(bool isEmergency, IUldDataItem dataItem)
        {
            IsEmergency = isEmergency;
            Parent = dataItem;
        }

        public IUldDataItem Parent { get; }
        public bool IsEmergency { get; }
        public string Name { get; set; }
        public int Id { get; set; }
        public int Shape2D { get; set; }
        public UldVector Size { get; } = new UldVector();
        public UldVector Position { get; } = new UldVector();
        public UldVector Rotation { get; } = new UldVector();
        public double HeightC0 { get; set; }
        public double HeightC90 { get; set; }
        public double HeightC180 { get; set; }
        public double HeightC270 { get; set; }
        public bool IsAbsolutePhotometry { get; set; }
        public IList<IUldLampData> LampDatas { get; } = new List<IUldLampData>();

        /// <summary>
        /// The photometric object set here knows this object as its owner.
        /// </summary>
        public IUldPhotometricObject PhotometricObject
        {
            get => _photometricObject;
            set
            {
                _photometricObject = value;
                if (value is UldPhotometricObject photometricObject) photometricObject.UldLightEmittingObject = this;
            }
        }

        internal XElement Write()
            => new XElement("LightEmittingObj", Xml.Attribute(nameof(IsEmergency), IsEmergency), Xml.Attribute(nameof(Name), Name),
                Xml.Attribute(nameof(Id), Id), Xml.Attribute(nameof(Shape2D), Shape2D),
                Xml.Vector(nameof(Position), Position), Xml.Vector(nameof(Rotation), Rotation),
                Xml.Attribute(nameof(HeightC0), HeightC0), Xml.Attribute(nameof(HeightC90), HeightC90),
                Xml.Attribute(nameof(HeightC180), HeightC180), Xml.Attribute(nameof(HeightC270), HeightC270),
                Xml.Attribute(nameof(IsAbsolutePhotometry), IsAbsolutePhotometry), Xml.Vector(nameof(Size), Size),
                LampDatas.Select(l => new XElement("LampData", Xml.Attribute(nameof(l.NoLamps), l.NoLamps),
                    Xml.Attribute(nameof(l.TotalFlux), l.TotalFlux), Xml.Attribute(nameof(l.ColorIndex), l.ColorIndex),
                    Xml.Attribute(nameof(l.TotalLoad), l.TotalLoad),
                    l.Texts.Select(t => new XElement("Text", Xml.Attribute(nameof(t.Name), t.Name), Xml.Attribute(nameof(t.Color), t.Color))))),
                (PhotometricObject as UldPhotometricObject)?.Write());

        internal void Read(XElement element)
        {
            Name = (string)element.Attribute(nameof(Name));
            Id = (int?)element.Attribute(nameof(Id)) ?? 0;
            Shape2D = (int?)element.Attribute(nameof(Shape2D)) ?? 0;
            Xml.Vector(element.Element(nameof(Position)), Position);
            Xml.Vector(element.Element(nameof(Rotation)), Rotation);
            HeightC0 = Xml.Double(element, nameof(HeightC0));
            HeightC90 = Xml.Double(element, nameof(HeightC90));
            HeightC180 = Xml.Double(element, nameof(HeightC180));
            HeightC270 = Xml.Double(element, nameof(HeightC270));
            IsAbsolutePhotometry = (bool?)element.Attribute(nameof(IsAbsolutePhotometry)) ?? false;
            Xml.Vector(element.Element(nameof(Size)), Size);
            foreach (XElement lamp in element.Elements("LampData"))
            {
                var lampData = new UldLampData
                {
                    NoLamps = (int?)lamp.Attribute("NoLamps") ?? 0,
                    TotalFlux = Xml.Double(lamp, "TotalFlux"),
                    ColorIndex = (string)lamp.Attribute("ColorIndex"),
                    TotalLoad = Xml.Double(lamp, "TotalLoad")
                };
                foreach (XElement text in lamp.Elements("Text"))
                    lampData.Texts.Add(new UldLampText { Name = (string)text.Attribute("Name"), Color = (string)text.Attribute("Color") });
                LampDatas.Add(lampData);
            }

            XElement photometry = element.Element("PhotometricObj");
            if (photometry != null)
            {
                var photometricObject = new UldPhotometricObject();
                photometricObject.Read(photometry);
                PhotometricObject = photometricObject;
            }
        }
    }
}

namespace UnifiedLuminaireDataTools.Impl.Photometry
{
    public class UldPhotometricObject : IUldPhotometricObject
    {
        public IUldLightEmittingObject UldLightEmittingObject { get; internal set; }
        public string Url { get; set; }
        public string Manufacturer { get; set; }
        public string MeasureProtocol { get; set; }
        public double[] CAngles { get; set; }
        public double[] GAngles { get; set; }
        public double[] IntensityValues { get; set; }
        public LdtSymmetry Symmetry { get; set; }
        public double[] DirectRatios { get; set; }
        public double CorrectionFactor { get; set; }
        public double MeasureTilt { get; set; }

        internal XElement Write()
            => new XElement("PhotometricObj", Xml.Attribute(nameof(Url), Url), Xml.Attribute(nameof(Manufacturer), Manufacturer),
                Xml.Attribute(nameof(MeasureProtocol), MeasureProtocol), Xml.Attribute(nameof(Symmetry), Symmetry),
                Xml.Attribute(nameof(CorrectionFactor), CorrectionFactor), Xml.Attribute(nameof(MeasureTilt), MeasureTilt),
                Xml.Numbers(nameof(CAngles), CAngles), Xml.Numbers(nameof(GAngles), GAngles),
                Xml.Numbers(nameof(IntensityValues), IntensityValues), Xml.Numbers(nameof(DirectRatios), DirectRatios));

        internal void Read(XElement element)
        {
            Url = (string)element.Attribute(nameof(Url));
            Manufacturer = (string)element.Attribute(nameof(Manufacturer));
            MeasureProtocol = (string)element.Attribute(nameof(MeasureProtocol));
            Symmetry = (LdtSymmetry)Enum.Parse(typeof(LdtSymmetry), (string)element.Attribute(nameof(Symmetry)) ?? nameof(LdtSymmetry.None));
            CorrectionFactor = Xml.Double(element, nameof(CorrectionFactor));
            MeasureTilt = Xml.Double(element, nameof(MeasureTilt));
            CAngles = Xml.Numbers(element, nameof(CAngles));
            GAngles = Xml.Numbers(element, nameof(GAngles));
            IntensityValues = Xml.Numbers(element, nameof(IntensityValues));
            DirectRatios = Xml.Numbers(element, nameof(DirectRatios));
        }
    }
}

namespace UnifiedLuminaireDataTools.Impl.Sld
{
    /// <summary>
    /// An SLD document is read and checked; nothing here asks for its content.
    /// </summary>
    public class SldProduct : ISldProduct
    {
        internal const string Root = "SLD";

        public bool IsFileReadable(string file) => File.Exists(file) && IsFileReadable(File.ReadAllBytes(file));

        public bool IsFileReadable(byte[] data) => Xml.RootName(data) == Root;

        public void LoadFile(string file) => LoadFile(File.ReadAllBytes(file));

        public void LoadFile(byte[] data) => Xml.Load(data, Root);
    }
}
