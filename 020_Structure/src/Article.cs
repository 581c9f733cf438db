using System;
using System.Collections.Generic;
using System.Linq;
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

        public List<Group> Groups { get; set; } = new List<Group>();

        public List<DesignCategory> DesignCategories { get; set; } = new List<DesignCategory>();

        public List<LUMsearchApplication> LUMSearchApplications { get; set; } = new List<LUMsearchApplication>();

        public List<Region> Regions { get; set; } = new List<Region>();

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

        /// <summary>
        /// Every lamp of the article: in its geometries and, at any depth, in its geometry
        /// combinations and their optional parts.
        /// </summary>
        public IEnumerable<LampGeometry> GetLamps()
        {
            return Geometries.Concat(GeometryCombis.SelectMany(AllGeometries))
                             .Concat(GeometryCombiOptionals.SelectMany(o => o.GeometryCombis).SelectMany(AllGeometries))
                             .Concat(GeometryOptionals.SelectMany(o => o.Geometries))
                             .OfType<LampGeometry>();
        }

        private static IEnumerable<Geometry> AllGeometries(GeometryCombi combi)
        {
            return combi.Geometries.Concat(combi.GeometryCombis.SelectMany(AllGeometries))
                        .Concat(combi.GeometryCombiOptionals.SelectMany(o => o.GeometryCombis).SelectMany(AllGeometries))
                        .Concat(combi.GeometryOptionals.SelectMany(o => o.Geometries));
        }
    }
}
