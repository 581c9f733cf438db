using System;
using System.Collections.Generic;
using System.Linq;
using M3DToolBox.Impl.MathTypes;
using Structure.LUMsearchManufFeatures.Container;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A luminaire article: its Article row (identifier, manufacturer, time stamps), status, texts,
    /// geometries and geometry combinations, mounting, files, groups, design categories, search
    /// applications and regions.
    /// </summary>
    [Serializable]
    public class Article : BasicFilesObject
    {
        public Article()
        {
            NodeType = (int)NodeTypes.Articles;
        }

        /// <summary>
        /// The id of the Article row, -1 while there is none.
        /// </summary>
        public int ArticleInfoID { get; set; } = -1;

        public string InternalIdentifier { get; set; } = string.Empty;

        public DateTime TimeStamp { get; set; } = DateTime.UtcNow;

        public DateTime LastModified { get; set; } = DateTime.UtcNow;

        public string Manufacturer { get; set; } = string.Empty;

        /// <summary>
        /// ArticleStatus flags as stored in _ArticleStatus.
        /// </summary>
        public int Status { get; set; }

        public List<Geometry> Geometries { get; set; } = new List<Geometry>();

        public List<GeometryCombi> GeometryCombis { get; set; } = new List<GeometryCombi>();

        public List<GeometryCombiOptional> GeometryCombiOptionals { get; set; } = new List<GeometryCombiOptional>();

        public List<GeometryOptional> GeometryOptionals { get; set; } = new List<GeometryOptional>();

        public Mounting MountingNode { get; set; }

        public MountingOptional MountingOptionalsNode { get; set; }

        /// <summary>
        /// The article's 3D model (an M4D with one part per data item): its first file with
        /// NodeSubType 6, the model files' subtype (Geometry.M3D), or null.
        /// </summary>
        public File M4D
        {
            get { return Files.FirstOrDefault(file => file != null && file.NodeSubType == 6); }
        }

        public List<Group> Groups { get; set; } = new List<Group>();

        public List<DesignCategory> DesignCategories { get; set; } = new List<DesignCategory>();

        public List<LUMsearchApplication> LUMSearchApplications { get; set; } = new List<LUMsearchApplication>();

        public List<Region> Regions { get; set; } = new List<Region>();

        /// <summary>
        /// The luminaire's user-defined properties by name, which its luminaire data (ULD) carries;
        /// set by UserPropertyProvider when DBA loads the luminaire.
        /// </summary>
        public Dictionary<string, string> UserProperties { get; set; } = new Dictionary<string, string>();

        public string UpdateGUID
        {
            get { return GetDialDefinedInfoValue(InfoTypes.UpdateGUID, string.Empty); }
            set { SetDialDefinedInfoValue(InfoTypes.UpdateGUID, value); }
        }

        public string ApplianceClass
        {
            get { return GetDialDefinedInfoValue(InfoTypes.ApplianceClass, string.Empty); }
            set { SetDialDefinedInfoValue(InfoTypes.ApplianceClass, value); }
        }

        public string IkRating
        {
            get { return GetDialDefinedInfoValue(InfoTypes.IkRating, string.Empty); }
            set { SetDialDefinedInfoValue(InfoTypes.IkRating, value); }
        }

        public string GetName(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleName, langID);
        }

        public void SetName(int langID, string name)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleName, langID, name);
        }

        public string GetNumber(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleNumber, langID);
        }

        public void SetNumber(int langID, string number)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleNumber, langID, number);
        }

        public string GetDescription(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleDescription, langID);
        }

        /// <summary>
        /// The article's picture: the first file whose NodeSubType is Picture, or null.
        /// </summary>
        public File Picture
        {
            get { return Files.FirstOrDefault(file => file != null && file.NodeSubType == (int)StructureEnums.Node.TreeFileType.Picture); }
        }

        /// <summary>
        /// The lamp data of every light-emitting object of the article's data items: each one's
        /// own lamp data, then its optional ones.
        /// </summary>
        public List<LampData> GetLampData()
        {
            var result = new List<LampData>();
            foreach (var leo in ULDEngine.GetDataItems(this).SelectMany(dataItem => dataItem.LEOList))
            {
                if (leo.LampData != null)
                {
                    result.Add(leo.LampData);
                }

                result.AddRange(leo.LampDataOptionals);
            }

            return result;
        }

        /// <summary>
        /// The size (X, Y, Z in m) of the geometry of the first data item that has a
        /// light-emitting object; all 0 when there is none.
        /// </summary>
        public Vector3D GetFirstDataItemWithLeoDimensionsInMeter()
        {
            var dataItem = ULDEngine.GetDataItems(this).FirstOrDefault(item => item.LEOList.Count > 0);
            if (dataItem == null)
            {
                return new Vector3D();
            }

            return new Vector3D(dataItem.Geo.SizeX, dataItem.Geo.SizeY, dataItem.Geo.SizeZ);
        }

        /// <summary>
        /// Every lamp of the article: in its geometries and, at any depth, in its geometry
        /// combinations and their optional parts.
        /// </summary>
        public IEnumerable<LampGeometry> GetLamps()
        {
            return AllGeometries().OfType<LampGeometry>();
        }

        /// <summary>
        /// Every equipment of the article, found as its lamps are.
        /// </summary>
        public IEnumerable<Equipment> GetEquipments()
        {
            return AllGeometries().OfType<Equipment>();
        }

        /// <summary>
        /// The files, geometries, geometry combinations and optional parts directly below the article.
        /// </summary>
        public override IEnumerable<object> GetSubNodes()
        {
            return base.GetSubNodes().Concat(Geometries).Concat(GeometryCombis)
                       .Concat(GeometryCombiOptionals).Concat(GeometryOptionals);
        }

        private IEnumerable<Geometry> AllGeometries()
        {
            return Geometries.Concat(GeometryCombis.SelectMany(AllGeometries))
                             .Concat(GeometryCombiOptionals.SelectMany(o => o.GeometryCombis).SelectMany(AllGeometries))
                             .Concat(GeometryOptionals.SelectMany(o => o.Geometries));
        }

        private static IEnumerable<Geometry> AllGeometries(GeometryCombi combi)
        {
            return combi.Geometries.Concat(combi.GeometryCombis.SelectMany(AllGeometries))
                        .Concat(combi.GeometryCombiOptionals.SelectMany(o => o.GeometryCombis).SelectMany(AllGeometries))
                        .Concat(combi.GeometryOptionals.SelectMany(o => o.Geometries));
        }
    }
}
