using System;
using System.Collections.Generic;
using System.Linq;
using Dial.Ralneren.LuminaireDataTools.Interfaces;
using Dial.Ralneren.UnifiedLuminaireData;
using Structure.Extensions;

namespace Structure
{
    public static partial class ULDEngine
    {
        /// <summary>
        /// Builds the luminaire data (ULD) of an article. Each data item of the article (sorted)
        /// becomes a ULD data item with the article's name and number and the data item's shape and
        /// size. Each of its LEOs with a photometry file becomes a light-emitting object filled from
        /// that file (an absolute photometry corrected first, unless invalid photometries are
        /// allowed), with the surface's id, part name, position and rotation, the lamps of its lamp
        /// data and its filters. Shapes and sizes then follow the data item's model (M3D) or the
        /// structure, as each surface's OverrideModelGeometryEnum says. The id is the article's hash
        /// (AutoGenerateHashedId) or its node id; the user-defined properties are written when
        /// WriteUserDefinedProperties is on. With cloneLum the article itself is left unchanged.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private static IProductDisp6 CreateComplexULD(Article luminaire, bool allowInvalidPhotometries, bool cloneLum)
        {
            Article article = cloneLum ? luminaire.DeepClone() : luminaire;

            IProductDisp6 product = new ProductClass();
            product.Manufacturer = article.Manufacturer;

            foreach (DataItem dataItem in GetSortedDataItems(article))
            {
                var uldDataItem = (IDataItemDisp8)product.AddDataItem();
                uldDataItem.Name = article.GetName(0);
                uldDataItem.ArticleNo = article.GetNumber(0);
                OverrideDataItemGeometryValues(dataItem, uldDataItem);

                var leoAssignments = new Dictionary<ILightEmittingObjDisp8, LEO>();

                foreach (LEO leo in dataItem.LEOList)
                {
                    // A LEO without a photometry file has no light distribution to send.
                    File ldc = GetLeoLDC(leo);
                    if (ldc == null)
                        continue;

                    ldc = CorrectItablesInCaseAbsolutePhotometry(ldc, allowInvalidPhotometries);

                    var uldLeo = (ILightEmittingObjDisp8)uldDataItem.AddLightEmittingObj(leo.LightEmittingSurface.Emergency);
                    uldLeo.LoadFromSafearray(ldc.BinaryContent);
                    uldLeo.ID = leo.LightEmittingSurface.ID;

                    if (!string.IsNullOrEmpty(leo.LightEmittingSurface.PartName))
                        uldLeo.Name = leo.LightEmittingSurface.PartName;

                    PhotometryData photoData = leo.LightEmittingSurface.PhotoData;
                    if (photoData != null)
                    {
                        uldLeo.Position = new object[] { photoData.PosX, photoData.PosY, photoData.PosZ };
                        uldLeo.Rotation = new object[] { photoData.RotX, photoData.RotY, photoData.RotZ };
                    }

                    SetLampData(uldLeo, leo);

                    if (!_noSpectrum)
                    {
                        if (leo.Filter != null)
                            AddFilter(ref product, ref uldLeo, leo.Filter);

                        foreach (Filter filter in leo.FilterOptionals)
                            AddFilter(ref product, ref uldLeo, filter);
                    }

                    leoAssignments.Add(uldLeo, leo);
                }

                File m3d = dataItem.Geo.M3D;
                OverrideLeoGeometryValues(leoAssignments,
                    m3d != null ? GetLeoGeometryValuesFromM3D(m3d) : new Dictionary<string, LeoGeometryValues>());
            }

            if (WriteUserDefinedProperties)
            {
                foreach (KeyValuePair<string, string> property in article.UserProperties)
                    product.set_UserProperty(property.Key, property.Value);
            }

            if (AutoGenerateHashedId)
                OverrideId(product, article);
            else
                product.ArticleID = article.ID;

            return product;
        }

        /// <summary>
        /// The surface's photometry file, or, where both the surface and the equipment let the lamp
        /// override it, the photometry of the lamp or of the module (when it has one).
        /// </summary>
        private static File GetLeoLDC(LEO leo)
        {
            File ldc = leo.LightEmittingSurface.LDC;
            LampData lampData = leo.LampData;

            if (leo.LightEmittingSurface.LampCanOverridePhotometry && lampData?.Equip != null &&
                lampData.Equip.LampCanOverridePhotometry)
            {
                File lampLdc = lampData.Module != null ? GetModuleLDC(lampData.Module) : lampData.Lamp?.PhotometryFile;
                if (lampLdc != null)
                    ldc = lampLdc;
            }

            return ldc;
        }

        /// <summary>
        /// With lamp data in the structure, the lamps read from the photometry file are replaced by
        /// the main lamp data and then the optional ones: the equipment's number of lamps and load,
        /// and the lamp's name, colour and flux (of all lamps; for a module, of all its channels).
        /// </summary>
        private static void SetLampData(ILightEmittingObjDisp8 uldLeo, LEO leo)
        {
            var lampDatas = new List<LampData>();
            if (leo.LampData != null)
                lampDatas.Add(leo.LampData);
            lampDatas.AddRange(leo.LampDataOptionals);

            if (lampDatas.Count == 0)
                return;

            uldLeo.ClearLampData();
            foreach (LampData lampData in lampDatas)
            {
                Equipment equip = lampData.Equip;
                if (lampData.Lamp != null)
                {
                    uldLeo.AddLampData(equip.NoLamps, lampData.Lamp.GetName(0), lampData.Lamp.GetLampColor(0),
                        equip.NoLamps * lampData.Lamp.LampData.Flux, equip.TotalLoad);
                }
                else
                {
                    double flux = 0;
                    foreach (Channel channel in lampData.Module.Channels)
                    {
                        Equipment channelEquip = channel.Geometries.OfType<Equipment>().FirstOrDefault();
                        foreach (LampGeometry lamp in channel.Geometries.OfType<LampGeometry>())
                            flux += (channelEquip?.NoLamps ?? 1) * lamp.LampData.Flux;
                    }

                    uldLeo.AddLampData(equip.NoLamps, lampData.Module.PartName, null, flux, equip.TotalLoad);
                }
            }
        }
    }
}
