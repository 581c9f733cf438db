// Stand-in for the design program's luminaire-data library (UnifiedLuminaireDataTools.Abstract):
// the interfaces of the ULD product model, with the members this program calls.
using System.Collections.Generic;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.LampData;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace UnifiedLuminaireDataTools.Abstract
{
    public interface IProduct
    {
        void LoadFile(string file);
        void LoadFile(byte[] data);
    }

    public enum UldCreatorFlag
    {
        None,
        CreatedEmpty,
        Sld,
        SldDevice,
        Zd,
        ZdDevice
    }

    public interface IUldProduct : IProduct
    {
        UldCreatorFlag CreatorFlag { get; set; }
        string Manufacturer { get; set; }
        int ArticleId { get; set; }
        IList<IUldDataItem> DataItems { get; }
        /// <summary>
        /// Properties the catalogue defines itself, by name.
        /// </summary>
        IDictionary<string, string> UserProperties { get; }
        IList<UldFilter> Filters { get; }
        IList<UldFilterRelation> FilterRelations { get; }
        byte[] SaveToArray();
    }

    /// <summary>
    /// A colour filter: names and numbers by language, and its spectrum (81 values, 380-780 nm).
    /// </summary>
    public class UldFilter
    {
        public int Id { get; set; }
        public string SpectrumName { get; set; }
        public IDictionary<int, string> Names { get; } = new SortedDictionary<int, string>();
        public IDictionary<int, string> Numbers { get; } = new SortedDictionary<int, string>();
        public int SpectrumType { get; set; }
        public double[] Spectrum { get; set; }
    }

    /// <summary>
    /// The filters that can be put on one light-emitting object.
    /// </summary>
    public class UldFilterRelation
    {
        public int Id { get; set; }
        public int LeoId { get; set; }
        public IList<int> FilterIds { get; } = new List<int>();
    }

    /// <summary>
    /// A size, position or direction in metres.
    /// </summary>
    public class UldVector
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}

namespace UnifiedLuminaireDataTools.Abstract.Sld
{
    public interface ISldProduct : IProduct
    {
    }
}

namespace UnifiedLuminaireDataTools.Abstract.DataItem
{
    /// <summary>
    /// Numbered as the catalogue's Shape3D IDs that ULDEngine sets: 1 a box, 2 round in X and Y.
    /// </summary>
    public enum Shape3dCodes
    {
        Undefined = 0,
        Rectangular = 1,
        Circular = 2
    }

    public class UldDataItemText
    {
        public string Name { get; set; }
        public string ArticleNo { get; set; }
    }

    public interface IUldDataItem
    {
        IUldProduct Product { get; }
        Shape3dCodes Shape { get; set; }
        UldVector Size { get; }
        IList<UldDataItemText> Texts { get; }
        IList<IUldLightEmittingObject> LightEmittingObjs { get; }
        /// <summary>
        /// Data items nested in this one.
        /// </summary>
        IList<IUldDataItem> DataItems { get; }
    }
}

namespace UnifiedLuminaireDataTools.Abstract.LightEmittingObj
{
    public interface IUldLightEmittingObject
    {
        IUldDataItem Parent { get; }
        bool IsEmergency { get; }
        string Name { get; set; }
        int Id { get; set; }
        /// <summary>
        /// The shape of the surface, numbered as M3D's Shape2D: 1 a rectangle, 2 a circle.
        /// </summary>
        int Shape2D { get; set; }
        UldVector Size { get; }
        UldVector Position { get; }
        /// <summary>
        /// In degrees about X, Y and Z.
        /// </summary>
        UldVector Rotation { get; }
        double HeightC0 { get; set; }
        double HeightC90 { get; set; }
        double HeightC180 { get; set; }
        double HeightC270 { get; set; }
        bool IsAbsolutePhotometry { get; set; }
        IList<IUldLampData> LampDatas { get; }
        IUldPhotometricObject PhotometricObject { get; set; }
    }
}

namespace UnifiedLuminaireDataTools.Abstract.LampData
{
    public class UldLampText
    {
        public string Name { get; set; }
        public string Color { get; set; }
    }

    public interface IUldLampData
    {
        int NoLamps { get; set; }
        IList<UldLampText> Texts { get; }
        double TotalFlux { get; set; }
        string ColorIndex { get; set; }
        double TotalLoad { get; set; }
    }
}

namespace UnifiedLuminaireDataTools.Abstract.Photometry
{
    /// <summary>
    /// The symmetry of a light distribution, numbered as in EULUMDAT (Isym 0-4).
    /// </summary>
    public enum LdtSymmetry
    {
        None = 0,
        VerticalAxis = 1,
        C0C180Plane = 2,
        C90C270Plane = 3,
        C0C180AndC90C270Planes = 4
    }

    public interface IUldPhotometricObject
    {
        IUldLightEmittingObject UldLightEmittingObject { get; }
        string Url { get; set; }
        string Manufacturer { get; set; }
        string MeasureProtocol { get; set; }
        double[] CAngles { get; set; }
        double[] GAngles { get; set; }
        /// <summary>
        /// cd/klm, C plane after C plane.
        /// </summary>
        double[] IntensityValues { get; set; }
        LdtSymmetry Symmetry { get; set; }
        double[] DirectRatios { get; set; }
        double CorrectionFactor { get; set; }
        double MeasureTilt { get; set; }
    }
}
