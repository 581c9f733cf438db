// Pending until step 12 (luminaire data for the design program): src/ULDEngine.cs stays out of
// the build until then. DBA reads its WriteUserDefinedProperties switch before it calls
// UserPropertyProvider.SetUserProperties; the user-defined properties are written for the
// luminaire data that step 12 builds, so until then the switch is off and SetUserProperties says
// so. The datasheet (012, step 11) and Article read an article's data items through
// GetDataItems: until then its walk over the geometry combinations (GetDataItems down to
// GetFilter) stands here, copied unchanged from src/ULDEngine.cs. Step 12 deletes this file.
using System;
using System.Collections.Generic;
using Structure;
using StructureEnums;

namespace Structure
{
    public static partial class ULDEngine
    {
        public static bool WriteUserDefinedProperties;
        public static bool WriteAccessoryProperties;

        private static Filter GetFilter(GeometryCombi geoCombi)
        {
            foreach (Geometry geo in geoCombi.Geometries)
            {
                if (geo.NodeSubType == (int)GeometrySubTypes.geoFilter)
                {
                    return (Filter)geo;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Scans one combi for equipment plus either a lamp geometry or a module. The last match of
        /// each kind wins because the loop never breaks. Lamp and module get LinkOnly = true as a
        /// side effect, even when null is returned because no equipment was found.
        /// </summary>
        private static LampData GetLampData(GeometryCombi geoCombi, bool throwException)
        {
            var result = new LampData();

            foreach (Geometry geo in geoCombi.Geometries)
            {
                if (geo.NodeSubType == (int)GeometrySubTypes.geoEquipment)
                    result.Equip = (Equipment)geo;
                if (geo.NodeSubType == (int)GeometrySubTypes.geoLampGeometry)
                {
                    result.Lamp = (LampGeometry)geo;
                    result.Lamp.LinkOnly = true;
                }
                if (geo.NodeType == (short)GeometryNodeTypes.geoModule)
                {
                    result.Module = (Module)geo;
                    result.Module.LinkOnly = true;
                }
            }

            if (result.Equip != null && ((result.Lamp != null || result.Module != null) ))
                return result;
            if (throwException)
                throw new ArgumentException("No LampData found");
            return null;
        }

        /// <summary>
        /// A LEO needs a photometric solid plus either main lamp data or at least one optional lamp
        /// data. Otherwise the method returns null or throws ArgumentException, depending on
        /// throwException.
        /// </summary>
        public static LEO GetLEO(GeometryCombi geoCombi, bool throwException)
        {
            var result = new LEO();
            var optionalId = -1;

            foreach (var geo in geoCombi.Geometries)
            {
                if (geo.NodeSubType == (int)GeometrySubTypes.geoPhotometricSolid)
                {
                    result.LightEmittingSurface = (PhotometricGeometry)geo;
                    break;
                }
            }

            result.Filter = GetFilter(geoCombi);

            foreach (var geo in geoCombi.GeometryOptionals)
            {
                foreach (var item in geo.Geometries)
                {
                    if (item is Filter filter)
                    {
                        result.FilterOptionals.Add(filter);
                    }
                }
            }


            // The first sub-combi with complete lamp data becomes the main lamp data and ends the
            // scan. Later sub-combis are therefore not searched for optional lamps.
            foreach (var luminaireModel in geoCombi.GeometryCombis)
            {
                var manualLampData = GetLampData(luminaireModel, false);

                if (manualLampData != null)
                {
                    result.LampData = manualLampData;
                    break;
                }

                // Without complete lamp data, optional lamp geometries are paired with the last
                // plain equipment found in this combi. If there is no such equipment, they are
                // ignored.
                Equipment equip = null;

                foreach (var geo in luminaireModel.Geometries)
                {
                    if (geo.NodeType == (int)GeometryNodeTypes.geoEquipment &&
                        geo.NodeSubType == (int)GeometrySubTypes.geoEquipment)
                    {
                        equip = (Equipment)geo;
                    }
                }
                if (equip != null)
                {
                    foreach (var geoGroup in luminaireModel.GeometryOptionals)
                    {
                        foreach (var geo in geoGroup.Geometries)
                        {
                            if (geo.NodeType == (int)GeometryNodeTypes.geoEquipment &&
                                geo.NodeSubType == (int)GeometrySubTypes.geoLampGeometry)
                            {
                                LampData lampdata = new LampData { Equip = equip, Lamp = (LampGeometry)geo };
                                result.LampDataOptionals.Add(lampdata);
                            }

                        }
                    }
                }
            }


            foreach (var luminaireModel in geoCombi.GeometryCombiOptionals)
            {
                // Counts from 0, once per optional combi. Only lamp data found directly in a
                // sub-combi gets this OptionalID; pairs built from equipment below keep their
                // default.
                optionalId++;

                foreach (var geo in luminaireModel.GeometryCombis)
                {
                    var manualLampData = GetLampData(geo, false);

                    if (manualLampData != null)
                    {
                        var data1 = manualLampData;
                        data1.OptionalID = optionalId;
                        result.LampDataOptionals.Add(data1);
                    }


                    // A sub-combi can contribute both its own lamp data above and equipment-paired
                    // optional lamps here.
                    Equipment equip = null;

                    foreach (var geo1 in geo.Geometries)
                    {
                        if (geo1.NodeType == (int)GeometryNodeTypes.geoEquipment &&
                            geo1.NodeSubType == (int)GeometrySubTypes.geoEquipment)
                        {
                            equip = (Equipment)geo1;
                        }
                    }
                    if (equip != null)
                    {
                        foreach (var geoGroup in geo.GeometryOptionals)
                        {
                            foreach (var geo1 in geoGroup.Geometries)
                            {
                                if (geo1.NodeType == (int)GeometryNodeTypes.geoEquipment &&
                                    geo1.NodeSubType == (int)GeometrySubTypes.geoLampGeometry)
                                {
                                    LampData lampdata = new LampData { Equip = equip, Lamp = (LampGeometry)geo1 };
                                    result.LampDataOptionals.Add(lampdata);
                                }

                            }
                        }
                    }
                }
            }

            if (result.LightEmittingSurface != null)
            {
                if (result.LampData != null || result.LampDataOptionals.Count > 0)
                    return result;
            }
            if (throwException)
                throw new ArgumentException("No LEO found");
            return null;
        }

        public static DataItem GetDataItem(GeometryCombi geoCombi, bool throwException)
        {
            var result = new DataItem();

            foreach (var geo in geoCombi.Geometries)
            {
                if (geo.NodeSubType == (int)GeometrySubTypes.geoCustomGeometry)
                {
                    result.Geo = geo;
                    break;
                }
            }


            // Failures in GetLEO are swallowed, so one malformed combi does not drop the whole
            // data item.
            foreach (var geo in geoCombi.GeometryCombis)
            {
                try
                {
                    var leo = GetLEO(geo, false);

                    if (leo != null)
                    {
                        result.LEOList.Add(leo);
                    }
                }
                catch { }
            }


            // Nested LEOs alone do not make a data item; a custom geometry is required.
            if (result.Geo != null)
            {
                return result;
            }
            if (throwException) throw new ArgumentException("No DataItem found");
            return null;
        }
        public static List<DataItem> GetDataItems(Article article)
        {
            return GetUnsortedDataItems(article);
        }

        private static List<DataItem> GetUnsortedDataItems(Article article)
        {
            List<DataItem> result = new();

            foreach (var geo in article.Geometries)
            {
                DataItem di = new DataItem();

                if (geo.NodeSubType == (int)GeometrySubTypes.geoCustomGeometry)
                {
                    di.Geo = geo;
                }
                
                if (di.Geo != null)
                {
                    result.Add(di);
                }
            }

            // Top-level LEOs can only be assigned when exactly one top-level data item exists.
            // With none or several, they are dropped.
            if (result.Count == 1)
            {
                foreach (var geo in article.GeometryCombis)
                {
                    try
                    {
                        var leo = GetLEO(geo, false);

                        if (leo != null)
                        {
                            result[0].LEOList.Add(leo);
                        }
                    }
                    catch { }
                }
            }

            // Each combi holding its own custom geometry becomes a further data item, appended
            // after the top-level ones.
            foreach (var geo in article.GeometryCombis)
            {
                try
                {
                    var di = GetDataItem(geo, false);

                    if (di != null)
                    {
                        result.Add(di);
                    }
                }
                catch { }
            }

            return result;
        }
    }
}

namespace StructureRepositories
{
    public partial class UserPropertyProvider
    {
        public void SetUserProperties(Article article)
        {
            SetUserProperties(article, false);
        }

        public void SetUserProperties(Article article, bool transaction)
        {
            throw new NotSupportedException("User-defined properties are written for the luminaire data of step 12.");
        }
    }
}
