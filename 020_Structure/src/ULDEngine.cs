/*
 * Turns a structure data model of articles, geometry combinations, equipment, lamps and photometry
 * into ULD product objects, then sends them to a project, saves them to a file or returns them as
 * bytes. The extraction helpers walk GeometryCombi trees into DataItem, LEO and LampData wrappers
 * that point back at the model's own objects. The leo helpers read shape, size, position and
 * rotation from existing ULD data items or from M3D/M4D model files and write them onto ULD
 * light-emitting objects, according to each surface's override mode. The public create methods
 * first screen photometries, then build through CreateComplexULD and report failures through
 * WriteUldLog. WriteUldLog tags each exception it writes so that outer catch blocks do not log it
 * a second time. Settings, the log lock and the image cache are static, so every caller in the
 * process shares them.
 */
using System;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
//thirdparty
using Newtonsoft.Json;
using CSpectrumUtilities;
//own Assemblies
using Dial.Security.Cryptography;
using Dial.Ralneren.UnifiedLuminaireData;
using Dial.Ralneren.UnifiedLuminaireData.Content;
using Dial.Ralneren.LuminaireDataTools;
using Dial.Ralneren.LuminaireDataTools.Interfaces;
using Dial.Data.OleDatabases;
using StructureEnums;
using Dial.Graphics;
using Dial.PhotometrySuite.Export.Interface.ExportFacility;
using Dial.PhotometrySuite.Import.Factory.Internal;
using Dial.PhotometrySuite.Core.Flux;
using Dial.PhotometrySuite.Core.Interface;
using Dial.PhotometrySuite.Core.Interface.Flux;
using Dial.PhotometrySuite.FileUtilities;
using Dial.PhotometrySuite.Core.Public;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.DataItem;
using M3DToolBox.Abstract.LEO;
using M3DToolBox.Impl;
using M3DToolBox.Impl.DataItem;
using M3DToolBox.Impl.LEO;
using M3DToolBox.Impl.MathTypes;
using Structure.Extensions;
using Structure.PhotometryCorrection.Implementation;
using Structure.ULDAccessories;
using ULDFileType = Dial.PhotometrySuite.ULD.ULDFileType;

namespace Structure
{
    public static partial class ULDEngine
    {
        private static bool _noSpectrum = false;

        /// <summary>
        /// Threshold for WriteUldLog: entries whose class compares below this value are dropped
        /// before anything is built or written. The default is Warning, so DebugWarning entries are
        /// skipped unless a caller lowers it through MinErrorClassToLog.
        /// </summary>
        private static ErrorClass _minErrorClass = ErrorClass.Warning;
        
        public static bool IgnoreRotationOrder = false;

        private const string MinRequiredDlx = "4.8.0.0";

        /////////////////////////////
        public static bool UseCompliantImagesCache { get; set; }

        /// <summary>
        /// Thread-safe store of image bytes keyed by string, shared by all threads because the
        /// class is static; ClearCache empties it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte[]> CompliantImages = new ();

        /// <summary>
        /// Empties the shared image cache for the whole process, not just for the caller.
        /// </summary>
        public static void ClearCache()
        {
            CompliantImages.Clear();
        }
        
        /// <summary>
        /// When false, GetLeoGeometryValuesFromM3D and GetLeoGeometryValuesFromM4D return empty
        /// dictionaries without loading any model. The static constructor sets it to true.
        /// </summary>
        public static bool UseM3DToolBox { get; set; }

        /// <summary>
        /// Read and write access to _minErrorClass, the threshold WriteUldLog checks first.
        /// </summary>
        public static ErrorClass MinErrorClassToLog
        {
            get { return _minErrorClass; }
            set { _minErrorClass = value; }
        }

        /// <summary>
        /// Returns the MinRequiredDlx constant unchanged.
        /// </summary>
        public static string MinRequiredDLXVersion
        {
            get { return MinRequiredDlx; }
        }

        /// <summary>
        /// Public switch that starts as true.
        /// </summary>
        public static bool AutoGenerateHashedId { get; set; } = true;

        /// <summary>
        /// These two flags and UseM3DToolBox are switched on by the static constructor, so they
        /// start true.
        /// </summary>
        public static bool WriteUserDefinedProperties;
        public static bool WriteAccessoryProperties;

        /// <summary>
        /// Serialises appends to the log file, so entries written from concurrent threads do not
        /// interleave.
        /// </summary>
        private static readonly Lock WriteUldLogLock = new Lock();

        /// <summary>
        /// Runs once, before the first use of any member, and switches the two write flags and the
        /// M3D toolbox on.
        /// </summary>
        static ULDEngine()
        {
            WriteUserDefinedProperties = true;
            WriteAccessoryProperties = true;
            UseM3DToolBox = true;
        }

        #region public: get STRUCTURE objects (e.g. LampData, LEO ...) from DataModel

        /// <summary>
        /// Scans only the direct Geometries of the combi and returns the first one whose sub type
        /// is the filter type. Optional groups and nested combis are not searched, and null comes
        /// back when nothing matches.
        /// </summary>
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
        /// Throwing form of GetLampData: a combi without complete lamp data raises
        /// ArgumentException instead of returning null.
        /// </summary>
        private static LampData GetLampData(GeometryCombi geoCombi)
        {
            return GetLampData(geoCombi, true);
        }

        /// <summary>
        /// Collects equipment, lamp geometry and module from the combi's direct geometries. A later
        /// match of the same kind overwrites an earlier one, so the last one found is used. The
        /// found lamp and module are flagged LinkOnly on the model objects themselves, so this call
        /// changes the data model as a side effect.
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
                // Modules are recognised by NodeType, unlike equipment and lamps, which are
                // recognised by NodeSubType.
                if (geo.NodeType == (short)GeometryNodeTypes.geoModule)
                {
                    result.Module = (Module)geo;
                    result.Module.LinkOnly = true;
                }
            }

            // Complete means equipment plus at least one light source, either a lamp or a module;
            // equipment alone, or a lamp without equipment, is not enough.
            if (result.Equip != null && ((result.Lamp != null || result.Module != null) ))
                return result;
            if (throwException)
                throw new ArgumentException("No LampData found");
            return null;
        }

        /// <summary>
        /// Throwing form of GetLEO: a combi that cannot form a LEO raises ArgumentException.
        /// </summary>
        public static LEO GetLEO(GeometryCombi geoCombi)
        {
            return GetLEO(geoCombi, true);
        }

        /// <summary>
        /// Builds a LEO in five steps: the first photometric solid becomes the light-emitting
        /// surface; the direct filter comes from GetFilter; filters in optional groups become
        /// FilterOptionals; lamp data comes from the child combis; and more optional lamp data
        /// comes from the optional child combis. The result is returned only if it has a surface
        /// and at least some lamp data.
        /// </summary>
        public static LEO GetLEO(GeometryCombi geoCombi, bool throwException)
        {
            var result = new LEO();
            // Starts at -1 so that the first optional combi, after its increment, gets OptionalID
            // 0, the second gets 1, and so on.
            var optionalId = -1;

            // The break keeps the first photometric solid when several are present.
            foreach (var geo in geoCombi.Geometries)
            {
                if (geo.NodeSubType == (int)GeometrySubTypes.geoPhotometricSolid)
                {
                    result.LightEmittingSurface = (PhotometricGeometry)geo;
                    break;
                }
            }

            result.Filter = GetFilter(geoCombi);

            // Only Filter instances inside the optional groups are taken; any other geometry kinds
            // in those groups are ignored.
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


            // The first child combi that yields complete lamp data becomes the primary LampData
            // and ends the loop. Child combis before it may already have added optional lamp data,
            // and child combis after it are never examined.
            foreach (var luminaireModel in geoCombi.GeometryCombis)
            {
                var manualLampData = GetLampData(luminaireModel, false);

                if (manualLampData != null)
                {
                    result.LampData = manualLampData;
                    break;
                }

                // For a child without complete lamp data, the last equipment node found is paired
                // with every optional lamp geometry in that child's optional groups, and each pair
                // is added to LampDataOptionals.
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


            // Each optional combi gets the next index. Unlike the primary loop, there is no break
            // here, so every child with complete lamp data is added, each stamped with the index
            // of its optional group.
            foreach (var luminaireModel in geoCombi.GeometryCombiOptionals)
            {
                optionalId++;

                foreach (var geo in luminaireModel.GeometryCombis)
                {
                    // Only lamp data built by GetLampData gets OptionalID here. The equipment and
                    // lamp pairs created further down keep whatever default LampData gives them.
                    var manualLampData = GetLampData(geo, false);

                    if (manualLampData != null)
                    {
                        manualLampData.OptionalID = optionalId;
                        result.LampDataOptionals.Add(manualLampData);
                    }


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

            // A surface alone is not enough: either primary or optional lamp data must exist. For
            // example, a combi with a photometric solid but no equipment in any child fails here.
            if (result.LightEmittingSurface != null)
            {
                if (result.LampData != null || result.LampDataOptionals.Count > 0)
                    return result;
            }
            if (throwException)
                throw new ArgumentException("No LEO found");
            return null;
        }

        public static DataItem GetDataItem(GeometryCombi geoCombi)
        {
            return GetDataItem(geoCombi, true);
        }

        /// <summary>
        /// A data item is the first custom geometry of the combi plus every child combi that forms
        /// a LEO. The collected LEOs are thrown away if no custom geometry is found, because only a
        /// non-null Geo makes the result valid.
        /// </summary>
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


            foreach (var geo in geoCombi.GeometryCombis)
            {
                // Children that throw while being turned into a LEO, for example on a cast, are
                // skipped silently, so one broken child does not stop the rest.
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


            if (result.Geo != null)
            {
                return result;
            }
            if (throwException) throw new ArgumentException("No DataItem found");
            return null;
        }
        #endregion

        /// <summary>
        /// Returns the items in discovery order; GetSortedDataItems gives the ordered form.
        /// </summary>
        public static List<DataItem> GetDataItems(Article article)
        {
            return GetUnsortedDataItems(article);
        }

        /// <summary>
        /// Sorts the item list and, inside each item, its LEOs, and then inside each LEO its
        /// optional filters, optional lamp data and the primary module's channels. List.Sort uses
        /// each element type's default ordering. The channel list belongs to the model's Module, so
        /// sorting it reorders the article's own data, not a copy.
        /// </summary>
        public static List<DataItem> GetSortedDataItems(Article article)
        {
            List<DataItem> result = GetUnsortedDataItems(article);

            result.Sort();

            for (int i = 0; i < result.Count; ++i)
            {
                DataItem di = result[i];

                // Null items are passed over, but they still take part in the outer sort above.
                if (di != null)
                {
                    di.LEOList.Sort();

                    for (int j = 0; j < di.LEOList.Count; ++j)
                    {
                        LEO leo = di.LEOList[j];

                        if (leo.FilterOptionals != null)
                            leo.FilterOptionals.Sort();

                        if (leo.LampDataOptionals != null)
                            leo.LampDataOptionals.Sort();

                        if (leo.LampData != null)
                        {
                            if (leo.LampData.Module != null)
                            {
                                if (leo.LampData.Module.Channels != null)
                                    leo.LampData.Module.Channels.Sort();
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Top-level custom geometries each become a DataItem. If there is exactly one, the
        /// article's direct combis that form LEOs are attached to it. After that, each direct combi
        /// that forms a DataItem is appended. For example, one custom geometry plus one LEO combi
        /// and one item combi gives two items. With zero or two top-level custom geometries, the
        /// top-level LEO combis are not attached anywhere.
        /// </summary>
        private static List<DataItem> GetUnsortedDataItems(Article article)
        {
            List<DataItem> result = new();

            foreach (var geo in article.Geometries)
            {
                // A wrapper is created for every geometry, but only those that received a custom
                // geometry are kept.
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

            // The same combis are tried again, this time as nested data items, so one combi can
            // add a LEO in the step above and also a DataItem here.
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
        /// <summary>
        /// For each language id, counts how many language entries mention it, either as their own
        /// LangID or as a translation key, and returns every id that reaches the highest count.
        /// Example: three entries with LangID 0, all translated to 1 and one also to 2, give the
        /// counts 0→3, 1→3, 2→1, so the result is [0, 1]. With no entries, the result is empty.
        /// </summary>
        public static List<int> GetCompleteLanguages(BasicObject input)
        {
            List<int> resultList = new List<int>();
            Dictionary<int, int> counterList = new Dictionary<int, int>();

            foreach (LanguageDependentInformation li in input.LangDepInfos)
            {
                if (counterList.ContainsKey(li.LangID))
                {
                    counterList[li.LangID]++;
                }
                else
                {
                    counterList[li.LangID] = 1;
                }

                foreach (var id in li.Translations.Keys)
                {
                    if (counterList.ContainsKey(id))
                    {
                        counterList[id]++;
                    }
                    else
                    {
                        counterList[id] = 1;
                    }
                }
            }

            // The first pass finds the highest count, and the second pass keeps all ids that tie
            // with it, so several languages can be returned.
            int maxCount = 0;

            foreach (var i in counterList.Keys)
            {
                if (counterList[i] > maxCount)
                {
                    maxCount = counterList[i];
                }
            }

            foreach (var i in counterList.Keys)
            {
                if (counterList[i] == maxCount)
                {
                    resultList.Add(i);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Collects each language id once, whether it appears as a LangID or as a translation key.
        /// The dictionary is used as a set, with each key mapped to itself, and the result order
        /// follows the dictionary's enumeration.
        /// </summary>
        public static List<int> GetAllLanguageIds(BasicObject obj, bool recursive)
        {
            Dictionary<int, int> languageIds = new();
            GetAllLanguageIds(obj, recursive, ref languageIds);

            if (languageIds == null)
                return new List<int>();

            return new List<int>(languageIds.Keys);
        }

        /// <summary>
        /// Non-recursive form: only the object itself is read, not its sub nodes.
        /// </summary>
        public static List<int> GetAllLanguageIds(BasicObject obj)
        {
            return GetAllLanguageIds(obj, false);
        }

        /// <summary>
        /// Adds the object's language ids to the shared dictionary passed by ref. Groups read them
        /// from the Content of each ContentList entry instead of from their own LangDepInfos. In
        /// recursive mode it descends into every sub node that is a BasicObject, and the same
        /// dictionary is passed down so that ids gather across the whole tree.
        /// </summary>
        private static void GetAllLanguageIds(BasicObject obj, bool recursive, ref Dictionary<int, int> languageIds)
        {
            if (obj == null)
                return;

            // Lets a caller pass null and still get a dictionary back through the ref parameter.
            if (languageIds == null)
                languageIds = new();

            // Only content entries that are LanguageDependentInformation count; other content
            // types in the group are skipped.
            if (obj is Group grp)
            {
                foreach (NumberedObject numObj in grp.ContentList)
                {
                    LanguageDependentInformation li = numObj.Content as LanguageDependentInformation;

                    if (li != null)
                    {
                        languageIds[li.LangID] = li.LangID;

                        foreach (KeyValuePair<int, string> translation in li.Translations)
                        {
                            languageIds[translation.Key] = translation.Key;
                        }
                    }
                }
            }
            else
            {
                foreach (LanguageDependentInformation li in obj.LangDepInfos)
                {
                    languageIds[li.LangID] = li.LangID;

                    foreach (KeyValuePair<int, string> translation in li.Translations)
                    {
                        languageIds[translation.Key] = translation.Key;
                    }
                }
            }

            if (!recursive)
                return;

            foreach (BasicObject subNode in obj.GetSubNodes().OfType<BasicObject>())
            {
                GetAllLanguageIds(subNode, true, ref languageIds);
            }
        }

        #region private: ULD to EXPORT
        /// <summary>
        /// Builds a ULD product directly from the raw bytes of a stored ULD file, through the
        /// creator's CreateFromSafearray.
        /// </summary>
        private static IProductDisp6 CreateUldFromFileContent(File uldFileObject)
        {
            return (IProductDisp6)((ULDCreator)new ULDCreatorClass()).CreateFromSafearray((object)uldFileObject.BinaryContent);
        }

        /// <summary>
        /// Derives the product's ArticleID by XOR-combining CRC32 values of strings: the
        /// modification date, the base name and number, eight fields of each mounting, and the
        /// name, power, flux and colour temperature of each lamp. Because XOR is commutative, the
        /// order of mountings and lamps does not change the result.
        /// </summary>
        private static void OverrideId(IProductDisp6 uldProduct, Article article)
        {
            // ToLongDateString keeps only the date part and formats it in the current culture, so
            // edits made on the same day give the same contribution.
            var resultId = Dial.Security.Cryptography.CRC32.ComputeInt(article.LastModified.ToLongDateString());

            resultId = resultId ^ Dial.Security.Cryptography.CRC32.ComputeInt(article.GetName(0));
            resultId = resultId ^ Dial.Security.Cryptography.CRC32.ComputeInt(article.GetNumber(0));

            // The main mounting may be null; null entries are skipped in the loop below.
            var mounting1 = new List<Mounting> { article.MountingNode };

            if (article.MountingOptionalsNode?.Mountings != null)
            {
                mounting1.AddRange(article.MountingOptionalsNode.Mountings);
            }
  
            // Numbers are turned into strings with the invariant culture, so the hash does not
            // depend on the machine's decimal separator.
            foreach (var m in mounting1)
            {
                if (m != null)
                {
                    resultId = resultId ^
                               Dial.Security.Cryptography.CRC32.ComputeInt(m.DefaultDistance
                                        .ToString(CultureInfo.InvariantCulture));

                    resultId = resultId ^
                               Dial.Security.Cryptography.CRC32.ComputeInt(m.DialDefined
                                        .ToString(CultureInfo.InvariantCulture));

                    resultId = resultId ^
                               Dial.Security.Cryptography.CRC32.ComputeInt(m.RalnerenMountingType
                                        .ToString(CultureInfo.InvariantCulture));

                    resultId = resultId ^
                               Dial.Security.Cryptography.CRC32.ComputeInt(m.MountingHeight
                                        .ToString(CultureInfo.InvariantCulture));

                    resultId = resultId ^
                               Dial.Security.Cryptography.CRC32.ComputeInt(m.MountingInfoID
                                        .ToString(CultureInfo.InvariantCulture));

                    resultId = resultId ^
                               Dial.Security.Cryptography.CRC32.ComputeInt(m.MountingType
                                        .ToString(CultureInfo.InvariantCulture));

                    resultId = resultId ^
                               Dial.Security.Cryptography.CRC32.ComputeInt(m.ID
                                        .ToString(CultureInfo.InvariantCulture));

                    resultId = resultId ^
                               Dial.Security.Cryptography.CRC32.ComputeInt(m.SortNo
                                        .ToString(CultureInfo.InvariantCulture));
                }
            }

            foreach (var lamp in article.GetLamps())
            {
                resultId =
                    resultId ^ Dial.Security.Cryptography.CRC32.ComputeInt(lamp.GetName(0));

                resultId =
                    resultId ^ Dial.Security.Cryptography.CRC32.ComputeInt(lamp.LampData?.Power
                        .ToString(CultureInfo.InvariantCulture));

                resultId =
                    resultId ^ Dial.Security.Cryptography.CRC32.ComputeInt(lamp.LampData?.Flux
                        .ToString(CultureInfo.InvariantCulture));

                resultId =
                    resultId ^ Dial.Security.Cryptography.CRC32.ComputeInt(lamp.LampData?.ColorTemperature
                        .ToString(CultureInfo.InvariantCulture));
            }

            // Overwrites any ArticleID the product already had.
            uldProduct.ArticleID = resultId;
        }
        #endregion

        #region File-Edits

        /// <summary>
        /// Leaves the photometry untouched when invalid photometries are being ignored. Otherwise
        /// it tries to correct the intensity tables of an absolute photometry file: on success the
        /// corrected file is returned and a DebugWarning is logged, which only reaches the log if
        /// the threshold is lowered to that class; on failure the original file is returned.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private static File CorrectItablesInCaseAbsolutePhotometry(File luminairePhotometryFile, bool ignoreInvalidPhotometries)
        {
            if (ignoreInvalidPhotometries)
            {
                return luminairePhotometryFile;
            }

            var photometryModifier = new PhotometryModifier();

            // The out variable holds the corrected file only when the call returns true; the else
            // branch replaces it with the input.
            if (photometryModifier.TryCorrectITablesInAbsolutePhotometryFile(
                    luminairePhotometryFile, 
                    out var modifiedPhotometryFile))
            {
                WriteUldLog(ErrorClass.DebugWarning, "Photometry correction error", null, modifiedPhotometryFile);
            }
            else
            {
                modifiedPhotometryFile = luminairePhotometryFile;
            }
            
            return modifiedPhotometryFile;
        }
        #endregion

        #region Leo override methods

        /// <summary>
        /// Walks the ULD data items depth first and merges each item's leo values into one
        /// dictionary keyed by leo name. The first name seen wins, so a top-level leo named "A"
        /// hides a nested leo also named "A". Nested items are gathered from NrDataItems and
        /// DataItem[j], and the same accumulator is passed down the recursion.
        /// </summary>
        private static Dictionary<string, LeoGeometryValues> GetLeoGeometryValues(
            List<IDataItemDisp8> dataItems, Dictionary<string, LeoGeometryValues> leoValuesResult = null)
        {
            // Top-level callers pass no dictionary; recursive calls reuse the caller's so all
            // levels fill one result.
            if (leoValuesResult == null)
            {
                leoValuesResult = new ();
            }

            for (int i = 0; i < dataItems.Count(); i++)
            {
                var dataItem = dataItems[i];

                var leoValues = GetLeoGeometryValues(dataItem);

                foreach (var kvp in leoValues)
                {
                    if (!leoValuesResult.ContainsKey(kvp.Key))
                    {
                        leoValuesResult.Add(kvp.Key, kvp.Value);
                    }
                }

                if (dataItem.NrDataItems > 0)
                {
                    var nestedDataItems = new List<IDataItemDisp8>();
                    for(int j = 0; j < dataItem.NrDataItems; ++j)
                        nestedDataItems.Add((IDataItemDisp8)dataItem.DataItem[j]);

                    GetLeoGeometryValues(nestedDataItems, leoValuesResult);
                }
            }
            return leoValuesResult;
        }

        /// <summary>
        /// Reads each light-emitting object of one ULD data item into LeoGeometryValues, unboxing
        /// the COM object[] arrays of size, position and rotation into double arrays. A shape id of
        /// 0 is replaced by 2. Dictionary.Add throws if two leos in the same item share a name,
        /// unlike the first-wins merge in the list overload.
        /// </summary>
        private static Dictionary<string, LeoGeometryValues> GetLeoGeometryValues(IDataItemDisp8 uldDataItem)
        {
            var proposedValues = new Dictionary<string, LeoGeometryValues>();
            for (int i = 0; i < uldDataItem.NrLightEmittingObj; i++)
            {
                var leo = (ILightEmittingObjDisp8)uldDataItem.LightEmittingObj[i];
                var geometryValues = new LeoGeometryValues(leo.Name)
                {
                    Shape2DId = leo.Shape2D == 0 ? 2 : leo.Shape2D,
                    Size = ((object[])leo.Size).Cast<double>().ToArray(),
                    Position = ((object[])leo.Position).Cast<double>().ToArray(),
                    Rotation = ((object[])leo.Rotation).Cast<double>().ToArray()
                };
                proposedValues.Add(geometryValues.LeoName, geometryValues);
            }
            return proposedValues;
        }

        /// <summary>
        /// Loads the M3D bytes into a model description and reads the geometry of every leo of its
        /// data item. The result is empty when the toolbox is disabled or the model has no data
        /// item.
        /// </summary>
        private static Dictionary<string, LeoGeometryValues> GetLeoGeometryValuesFromM3D(File m3DFile)
        {
            var result = new Dictionary<string, LeoGeometryValues>();
            if (!UseM3DToolBox)
                return result;

            // The description is created without a parent M4D descriptor, since it stands alone.
            var m3dConverter = new M3dDescr((IM4dDescr)null);
            m3dConverter.LoadFile((byte[])m3DFile.BinaryContent);

            if (m3dConverter.DataItem == null)
                return result;

            IList<ILightEmittingObject> leos = m3dConverter.DataItem.Leos;
            List<ILightEmittingObject> leoList = new List<ILightEmittingObject>();

            for (int i = 0; i < leos.Count; i++)
            {
                ILightEmittingObject leo = leos[i];
                leoList.Add(leo);
            }

            ReadLeoValuesFromModel(leoList, result);
            return result;
        }

        /// <summary>
        /// Collects leos from the data items of an M4D description. A null filter takes every data
        /// item; otherwise only items whose Name equals the filter exactly are used. The leos are
        /// then read into one dictionary keyed by name.
        /// </summary>
        private static Dictionary<string, LeoGeometryValues> GetLeoGeometryValuesFromM4D(
            M4dDescr m4DDesc, string dataItemFilter = null
        )
        {
            var result = new Dictionary<string, LeoGeometryValues>();
            if (!UseM3DToolBox)
                return result;

            IList<IM3dDescr> dataItemsList = m4DDesc.DataItems;
            var leoList = new List<ILightEmittingObject>();
            var dataItemList = new List<IM3dDescr>();

            for (int i = 0; i < dataItemsList.Count; i++)
            {
                IM3dDescr dataItem = dataItemsList[i];
                if (dataItemFilter == null)
                {
                    dataItemList.Add(dataItem);
                }
                else if (dataItem.Name == dataItemFilter)
                {
                    dataItemList.Add(dataItem);
                }
            }

            for (int i = 0; i < dataItemList.Count; i++)
            {
                var dataItem = dataItemList[i];

                // The type test also skips entries whose DataItem is null, because `is` is false
                // for null.
                if (dataItem.DataItem is IDataItem)
                {
                    var leos = dataItem.DataItem.Leos;

                    for (int j = 0; j < leos.Count; j++)
                    {
                        ILightEmittingObject leo = leos[j];
                        leoList.Add(leo);
                    }
                }
            }            

            ReadLeoValuesFromModel(leoList, result);

            return result;
        }

        /// <summary>
        /// Converts each model leo's transformation vectors into arrays of X, Y and Z and stores
        /// them under the leo's name; a shape id of 0 becomes 2 as in the ULD reader. The first leo
        /// with a given name is kept; later ones with the same name are not stored and only logged
        /// as a warning.
        /// </summary>
        private static void ReadLeoValuesFromModel(List<ILightEmittingObject> modelLeoDescriptions, Dictionary<string, LeoGeometryValues> leoValues)
        {
            foreach (var leo in modelLeoDescriptions)
            {
                var geometryValues = new LeoGeometryValues(leo.Name)
                {
                    Shape2DId = leo.Shape2D == 0 ? 2 : (int) leo.Shape2D,
                    Size = new[] { leo.Transformation.Size.X, leo.Transformation.Size.Y, leo.Transformation.Size.Z },
                    Position = new[] { leo.Transformation.Position.X, leo.Transformation.Position.Y, leo.Transformation.Position.Z },
                    Rotation = new[] { leo.Transformation.Rotation.X, leo.Transformation.Rotation.Y, leo.Transformation.Rotation.Z }
                };

                if (!leoValues.ContainsKey(geometryValues.LeoName))
                {
                    leoValues.Add(geometryValues.LeoName, geometryValues);
                }
                else
                {
                    // A fresh InvalidOperationException is passed only so that the log entry gets
                    // an error message block.
                    string caption = "Model with ambiguous leo names: " + geometryValues.LeoName;

                    WriteUldLog(ErrorClass.Warning, caption, new InvalidOperationException(), leo);
                }
            }
        }

        /// <summary>
        /// Applies each structure LEO's override mode to its ULD light-emitting object. With Off,
        /// shape and size come from the model values looked up by leo name. With OnStructure,
        /// shape, size, position and rotation come from the structure surface. With OnSubItem,
        /// nothing changes. In both active modes, Shape2D is set from the structure surface last.
        /// </summary>
        private static void OverrideLeoGeometryValues(
            Dictionary<ILightEmittingObjDisp8, LEO> leoAssignments,
            Dictionary<string, LeoGeometryValues> leoGeometryValuesFromModel)
        {
            foreach (KeyValuePair<ILightEmittingObjDisp8, LEO> leoAssignment in leoAssignments)
            {
                // Each assignment needs a LightEmittingSurface; a LEO without one throws a
                // NullReferenceException here.
                if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum ==
                    OverrideModelGeometryEnum.Off)
                {
                    // Any shape taken from the model inside SetLeoShapeAndSize is replaced on the
                    // next line, so in Off mode only the model's size survives.
                    SetLeoShapeAndSize(leoAssignment.Key, leoGeometryValuesFromModel);

                    //The Size property setter sets Shape2D = SQUARE
                    leoAssignment.Key.Shape2D = leoAssignment.Value.LightEmittingSurface.Shape2D;
                }
                else if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum ==
                         OverrideModelGeometryEnum.OnStructure)
                {
                    SetLeoShapeAndSizeFromStructureLeo(leoAssignment);

                    SetLeoPositionFromStructureLeo(leoAssignment);

                    SetLeoRotationFromStructureLeo(leoAssignment);

                    //The Size property setter sets Shape2D = SQUARE
                    leoAssignment.Key.Shape2D = leoAssignment.Value.LightEmittingSurface.Shape2D;
                }
                else if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum ==
                         OverrideModelGeometryEnum.OnSubItem)
                {
                    //Intended not implemented
                }
            }
        }

        /// <summary>
        /// Copies the custom geometry's 3D shape and its three sizes onto the ULD data item; the
        /// sizes are boxed into an object[] as the COM property expects.
        /// </summary>
        private static void OverrideDataItemGeometryValues(
            DataItem structureDataItem,
            IDataItemDisp8 uldDataItem)
        {
            uldDataItem.Shape3D = structureDataItem.Geo.Shape3D;
            uldDataItem.Size = new object[]
                {structureDataItem.Geo.SizeX, structureDataItem.Geo.SizeY, structureDataItem.Geo.SizeZ};
        }

        /// <summary>
        /// Position comes from the Displacement of each axis modifier, with 0 used for any axis
        /// whose modifier is missing.
        /// </summary>
        private static void SetLeoPositionFromStructureLeo(
            KeyValuePair<ILightEmittingObjDisp8, LEO> leoAssignment)
        {
            leoAssignment.Key.Position = new object[]
            {
                leoAssignment.Value.LightEmittingSurface.ModX != null
                    ? leoAssignment.Value.LightEmittingSurface.ModX.Displacement
                    : 0d,
                leoAssignment.Value.LightEmittingSurface.ModY != null
                    ? leoAssignment.Value.LightEmittingSurface.ModY.Displacement
                    : 0d,
                leoAssignment.Value.LightEmittingSurface.ModZ != null
                    ? leoAssignment.Value.LightEmittingSurface.ModZ.Displacement
                    : 0d
            };
        }

        /// <summary>
        /// Sets the shape, then writes the size only if it passes IsValidLeoSize; otherwise the
        /// object keeps its current size. Because the Size setter resets the shape,
        /// OverrideLeoGeometryValues sets Shape2D again after calling this.
        /// </summary>
        private static void SetLeoShapeAndSizeFromStructureLeo(
            KeyValuePair<ILightEmittingObjDisp8, LEO> leoAssignment)
        {
            leoAssignment.Key.Shape2D = leoAssignment.Value.LightEmittingSurface.Shape2D;

            object[] LdSize = new object[]
            {
                leoAssignment.Value.LightEmittingSurface.SizeX, leoAssignment.Value.LightEmittingSurface.SizeY,
                leoAssignment.Value.LightEmittingSurface.SizeZ
            };

            if (IsValidLeoSize(LdSize.Cast<double>().ToArray()))
            {
                leoAssignment.Key.Size = LdSize;
            }
        }

        /// <summary>
        /// Rotation comes from the BasicAngle of each axis modifier, with 0 used for any axis whose
        /// modifier is missing.
        /// </summary>
        private static void SetLeoRotationFromStructureLeo(
            KeyValuePair<ILightEmittingObjDisp8, LEO> leoAssignment)
        {
            leoAssignment.Key.Rotation = new object[]
            {
                leoAssignment.Value.LightEmittingSurface.ModX != null
                    ? leoAssignment.Value.LightEmittingSurface.ModX.BasicAngle
                    : 0d,
                leoAssignment.Value.LightEmittingSurface.ModY != null
                    ? leoAssignment.Value.LightEmittingSurface.ModY.BasicAngle
                    : 0d,
                leoAssignment.Value.LightEmittingSurface.ModZ != null
                    ? leoAssignment.Value.LightEmittingSurface.ModZ.BasicAngle
                    : 0d
            };
        }

        /// <summary>
        /// Does nothing when the leo's name has no entry in the dictionary. Otherwise the shape is
        /// set, and the size is set only if valid; an invalid size leaves the existing one in
        /// place.
        /// </summary>
        private static void SetLeoShapeAndSize(
            ILightEmittingObjDisp8 leo,
            Dictionary<string, LeoGeometryValues> leoGeometryValues)
        {
            if (!leoGeometryValues.ContainsKey(leo.Name))
                return;

            var value = leoGeometryValues[leo.Name];
            leo.Shape2D = value.Shape2DId;

            if (IsValidLeoSize(value.Size))
            {
                leo.Size = value.Size.Cast<object>().ToArray();
            }
        }

        /// <summary>
        /// Fixes the size and rotation of model-side leos whose structure surface has override mode
        /// Off. With several assignments, each is matched to a model leo by name; with exactly one,
        /// the first model leo is used whatever its name. The size comes from the model leo when
        /// valid, otherwise from the size stored in the LDC when that is valid, otherwise it is
        /// left unchanged. The rotation is always copied from the model leo.
        /// </summary>
        private static void CorrectLeoSizesAndRotationM4D(
            Dictionary<ILightEmittingObject, LEO> leoAssignments,
            M4dDescr m4DDesc)
        {
            var modelLeos = new List<ILightEmittingObject>();
            // Model leos from all data items of the M4D are pooled, so matching by name works
            // across data items.
            foreach (var dataItem in m4DDesc.DataItems.Where(dataItem => dataItem.DataItem != null))
            {
                modelLeos.AddRange(dataItem.DataItem.Leos);
            }

            // An empty assignment dictionary, or a single assignment with no model leos, reaches
            // First() in the else branch, which throws InvalidOperationException.
            if (leoAssignments.Count > 1)
            {
                foreach (var leoAssignment in leoAssignments)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(leoAssignment.Key.Name);
                    for(var i = 0; i < modelLeos.Count; ++i)
                        sb.AppendLine(modelLeos[i].Name);



                    // Assignments whose name has no model counterpart are left as they are.
                    if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum ==
                        OverrideModelGeometryEnum.Off)
                        if (modelLeos.Any(l => l.Name.Equals(leoAssignment.Key.Name)))
                        {
                            var eqpModelLeo = modelLeos.First(l => l.Name.Equals(leoAssignment.Key.Name));

                            if (HasLeoValidSize(eqpModelLeo))
                            {
                                leoAssignment.Key.Transformation.Size = eqpModelLeo.Transformation.Size;
                            }
                            else
                            {
                                var leoSizeFromLdc = GetLeoSizeFromLdc(leoAssignment.Value);
                                if (IsValidLeoSize(leoSizeFromLdc))
                                {
                                    leoAssignment.Key.Transformation.Size = new Vector3D(leoSizeFromLdc[0], leoSizeFromLdc[1], leoSizeFromLdc[2]);
                                }
                            }

                            leoAssignment.Key.Transformation.Rotation = eqpModelLeo.Transformation.Rotation;
                        }
                }
            }
            else
            {
                var leoAssignment = leoAssignments.First();
                if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum ==
                    OverrideModelGeometryEnum.Off)
                {
                    var modelLeo = modelLeos.First();

                    if (HasLeoValidSize(modelLeo))
                    {
                        leoAssignment.Key.Transformation.Size = modelLeo.Transformation.Size;
                    }
                    else
                    {
                        var leoSizeFromLdc = GetLeoSizeFromLdc(leoAssignment.Value);
                        if (IsValidLeoSize(leoSizeFromLdc))
                        {
                            leoAssignment.Key.Transformation.Size = new Vector3D(leoSizeFromLdc[0], leoSizeFromLdc[1], leoSizeFromLdc[2]);
                        }
                    }

                    leoAssignment.Key.Transformation.Rotation = modelLeo.Transformation.Rotation;
                }
            }
        }

        /// <summary>
        /// M3D version of the size and rotation fix: every leo in the loaded model is matched by
        /// name to the first assignment with that name, and only surfaces in Off mode are changed.
        /// The same order of fallbacks is used: model size, then LDC size, then unchanged, with the
        /// rotation always taken from the model.
        /// </summary>
        private static void CorrectLeoSizesAndRotationM3D(
            Dictionary<ILightEmittingObject, LEO> leoAssignments,
            File m3DFile)
        {
            var m3dDescr = new M3dDescr((IM4dDescr)null);
            m3dDescr.LoadFile(m3DFile.BinaryContent);

            // Returns without changes when the model has no data item.
            if (!(m3dDescr.DataItem is IDataItem))
                return;

            foreach (var leoDescr in m3dDescr.DataItem.Leos)
            {
                if (leoAssignments.Any(l => l.Key.Name.Equals(leoDescr.Name)))
                {
                    KeyValuePair<ILightEmittingObject, LEO> leoAssignment =
                        leoAssignments.First(l => l.Key.Name.Equals(leoDescr.Name));

                    if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum ==
                        OverrideModelGeometryEnum.Off)
                    {
                        if (HasLeoValidSize(leoDescr))
                        {
                            leoAssignment.Key.Transformation.Size = leoDescr.Transformation.Size;
                        }
                        else
                        {
                            var leoSizeFromLdc = GetLeoSizeFromLdc(leoAssignment.Value);
                            if (IsValidLeoSize(leoSizeFromLdc))
                            {
                                leoAssignment.Key.Transformation.Size = new Vector3D(leoSizeFromLdc[0], leoSizeFromLdc[1], leoSizeFromLdc[2]);
                            }
                        }

                        leoAssignment.Key.Transformation.Rotation = leoDescr.Transformation.Rotation;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the LDC bytes of the LEO's surface into a new COM light-emitting object and
        /// returns the size it reports, as doubles.
        /// </summary>
        private static double[] GetLeoSizeFromLdc(LEO leo)
        {
            var leoClass = new LightEmittingObjClass();
            ((ILightEmittingObjDisp8)leoClass).LoadFromSafearray(leo.LightEmittingSurface.LDC.BinaryContent);

            return ((object[])((ILightEmittingObjDisp8)leoClass).Size).Cast<double>().ToArray();
        }

        /// <summary>
        /// Any exception while reading the transformation is logged as a warning and counts as an
        /// invalid size, so callers fall back to the LDC size.
        /// </summary>
        private static bool HasLeoValidSize(ILightEmittingObject leoDescr)
        {
            try
            {
                return IsValidLeoSize(leoDescr.Transformation.Size);
            }
            catch (Exception ex)
            {
                WriteUldLog(ErrorClass.Warning, "Invalid leo size.", ex, leoDescr);
                return false;
            }
        }

        /// <summary>
        /// A size is valid when it is not null and at most one component is exactly zero. For
        /// example, [1, 2, 0] is valid but [1, 0, 0] is not. NaN components are not counted as
        /// zero.
        /// </summary>
        private static bool IsValidLeoSize(double[] size)
        {
            return size != null && size.Count(val => val.Equals(0)) <= 1;
        }

        /// <summary>
        /// The cast to object makes the null test use reference equality and bypass any == operator
        /// that Vector3D may define.
        /// </summary>
        private static bool IsValidLeoSize(Vector3D size)
        {
            if ((object)size == null)
            {
                return false;
            }

            return IsValidLeoSize(new double[] { size.X, size.Y, size.Z });
        }
        #endregion

        /// <summary>
        /// Adds the filter to the product's filter controller and links it to the given leo. The
        /// spectrum is built from SpectrumRef, and one with fewer than 81 data pairs is
        /// interpolated before being converted. Names and numbers are copied for language 0 and
        /// every translation. The filter object is added only if no object with the same ID exists.
        /// The leo's existing relation gets the filter ID, or a new relation is created.
        /// </summary>
        private static void AddFilter(ref IProductDisp6 product, ref ILightEmittingObjDisp8 leo, Filter filterObj)
        {
            CSpectrum spec = filterObj.SpectrumRef != null
                ? new CSpectrum(filterObj.SpectrumRef.Content, filterObj.SpectrumRef.Label)
                : null;
            if (spec != null && spec.DataPairCount < 81)
                spec = spec.Interpolate();

            // The controller is created on first use, so the first filter added to a product sets
            // it up.
            if (product.FilterController == null)
                product.FilterController = new FilterController();

            // This is built even when there is no spectrum, but it is only stored when a spectrum
            // exists.
            _SPECTRUM withValue = new _SPECTRUM{
                Values = spec != null ? spec.ConvertToULDValues().m_arrdIntensities : default,
                Type = tagSpectrumType.eSpectrumTypeCSpectrumObj
            };

            var uldFileterObj = new FilterObj
            {
                ID = filterObj.ID
            };

            if (filterObj.SpectrumRef != null)
            {
                uldFileterObj.SpectrumName = filterObj.SpectrumRef.Label;
            }

            // A failure while setting names is logged as a warning and does not stop the filter
            // from being added; the number block below is handled the same way.
            try
            {
                if (filterObj.Name != null && !string.IsNullOrEmpty(filterObj.Name.Content))
                {
                    // Language 0 takes the base content; each translation is then written under
                    // its language id, converted to short, and empty translations are skipped.
                    uldFileterObj.set_ArticleName(0, filterObj.Name.Content);

                    if (filterObj.Name.Translations != null)
                    {
                        foreach (var translationId in filterObj.Name.Translations.Keys)
                        {
                            if (!string.IsNullOrEmpty(filterObj.GetName(translationId)))
                                uldFileterObj.set_ArticleName((short)translationId, filterObj.GetName(translationId));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteUldLog(ErrorClass.Warning, "Unable to set filter name", ex, filterObj);
            }

            try
            {
                if (filterObj.Number != null && !string.IsNullOrEmpty(filterObj.Number.Content))
                {
                    uldFileterObj.set_ArticleNo(0, filterObj.Number.Content);

                    if (filterObj.Number.Translations != null)
                    {
                        foreach (var translationId in filterObj.Number.Translations.Keys)
                        {
                            if (!string.IsNullOrEmpty(filterObj.GetNumber(translationId)))
                                uldFileterObj.set_ArticleNo((short)translationId, filterObj.GetNumber(translationId));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteUldLog(ErrorClass.Warning, "Unable to set filter number", ex, filterObj);
            }

            if (spec != null)
                uldFileterObj.put_Spectrum(withValue);

            IFilterControllerDisp controller = (IFilterControllerDisp)product.FilterController;

            // Deduplication is by ID only, so a second filter with the same ID but other data is
            // not added.
            bool foundFilterObj = false;
            int nrFilterObj = controller.NrFilterObj;
            for (int i = 0; i < nrFilterObj; i++)
            {
                FilterObj fil = (FilterObj)controller.get_FilterObj(i);

                if (fil.ID == uldFileterObj.ID)
                {
                    foundFilterObj = true;
                }
            }

            if (!foundFilterObj)
            {
                controller.AddFilterObj(uldFileterObj);
            }

            var filterRelation =  new FilterRelationObjClass();

            bool foundFilterRelation = false;
            IFilterRelationObjDisp filRel = null;
            // Each leo has at most one relation, found by LeoID; the break keeps filRel pointing
            // at that relation.
            for (int i = 0; i < controller.NrFilterRelationObj; i++)
            {
                filRel = (IFilterRelationObjDisp)controller.get_FilterRelationObj(i);

                if (filRel.LeoID == leo.ID)
                {
                    foundFilterRelation = true;
                    break;
                }
            }

            if (!foundFilterRelation)
            {
                // The new relation's ID is the current count plus one; with two relations already
                // present, it gets 3.
                filterRelation.ID = controller.NrFilterRelationObj + 1;
                filterRelation.LeoID = leo.ID;
                filterRelation.AddFilterObjID(uldFileterObj.ID);
                controller.AddFilterRelationObj(filterRelation);
            }
            else
            {
                // An existing relation for the leo gets the extra filter ID, so one leo can carry
                // several filters.
                filRel.AddFilterObjID(uldFileterObj.ID);
            }
        }

        /// <summary>
        /// Returns true as soon as any LEO of any data item has an invalid photometry. A null
        /// article, or any exception while collecting items, counts as valid here, unlike
        /// HasLeoInvalidPhotometry, where exceptions count as invalid.
        /// </summary>
        public static bool HasArticleInvalidPhotometries(Article article)
        {
            try
            {
                if (article == null)
                    return false;

                var dataItems = GetDataItems(article);

                if (dataItems != null)
                {
                    if (dataItems.Count > 0)
                    {
                        foreach (var di in dataItems)
                        {
                            if (di.LEOList != null)
                            {
                                if (di.LEOList.Count > 0)
                                {
                                    foreach (var leo in di.LEOList)
                                    {
                                        if (HasLeoInvalidPhotometry(leo))
                                            return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            
            return false;
        }

        /// <summary>
        /// Parses the surface's LDC bytes and treats the photometry as invalid when the total
        /// integrated flux is 0 or NaN, or when parsing throws. A LEO with no surface or no LDC
        /// counts as valid.
        /// </summary>
        public static bool HasLeoInvalidPhotometry(LEO leo)
        {
            try
            {
                if (leo != null)
                {
                    if (leo.LightEmittingSurface != null)
                    {
                        if (leo.LightEmittingSurface.LDC != null)
                        {
                            using (var dataStream = new MemoryStream(leo.LightEmittingSurface.LDC.BinaryContent))
                            {
                                // The parser returns partial results instead of failing, and it is
                                // called without cross-validation and with a 0.050 threshold.
                                var importFactory = Dial.PhotometrySuite.Import.Module.CreatePhotometryParser(LorReturnMode.ReturnPartialLor);
                                var dataPhotometryFile = importFactory.Parse(dataStream, crossValidation: false, threshold: 0.050);
                                var integratedFluxes = dataPhotometryFile.Calculations.IntegratedFluxes;
                                var totalIntegratedFlux = integratedFluxes.Sum;
                                // double.Equals, unlike ==, treats NaN as equal to NaN, so this
                                // comparison catches a NaN total.
                                if (totalIntegratedFlux.Equals(0) || totalIntegratedFlux.Equals(double.NaN))
                                    return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return true; 
            }
            return false;
        }

        /// <summary>
        /// Returns true if any info record on the file has the invalid photometry type. A null
        /// file, missing or empty infos, or an exception all give false.
        /// </summary>
        public static bool IsInvalidPhotometryFile(File photometryFile)
        {
            try
            {
                if (photometryFile != null)
                {
                    if (photometryFile.Infos != null)
                    {
                        if (photometryFile.Infos.Count >= 1)
                        {
                            foreach (var info in photometryFile.Infos)
                            {
                                if (info.InformationTypeID == (int) InformationTypes.Invalid_photometry)
                                    return true;
                            }
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        #region public: create ULD-Objects

        /// <summary>
        /// Makes the chosen equipment the default: it gets SortNo 0 and every other equipment of
        /// the article gets 1. The article ID is then XOR-combined with the equipment's hash code
        /// before the normal create-and-send runs. These changes are made on the caller's article.
        /// If the equipment's ID is not among the article's equipments, a warning is logged and
        /// nothing is sent.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void CreateULDAndSendToProjectWithSelectedEquipment(Article luminaire, Equipment selectedEquipment, bool allowInvalidPhotometries = false, bool cloneArticle = true)
        {
            bool found = false;

            foreach (var eqp in luminaire.GetEquipments())
            {
                if (eqp.ID == selectedEquipment.ID)
                {
                    eqp.SortNo = 0;
                    found = true;
                }
                else
                {
                    eqp.SortNo = 1;
                }
            }

            // The SortNo values have already been rewritten at this point, even though nothing
            // will be sent.
            if (!found)
            {
                WriteUldLog(ErrorClass.Warning,
                    "Unable to create set default equipment.",
                    new Exception("Selected equipment is not part of article."),
                    luminaire);

                return;
            }

            luminaire.ID = luminaire.ID ^ selectedEquipment.GetHashCode();

            CreateULDAndSendToProject(luminaire, allowInvalidPhotometries, cloneArticle);
        }
        
        /// <summary>
        /// Refuses to build when the photometry is invalid and invalid photometries are not
        /// allowed. Otherwise it builds the product through CreateComplexULD and sends it through a
        /// creator that is disposed afterwards. Exceptions are logged as errors unless WriteUldLog
        /// has already tagged them, so each failure appears in the log only once.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void CreateULDAndSendToProject(Article luminaire, bool allowInvalidPhotometries = false, bool cloneArticle = true)
        {
            if (!allowInvalidPhotometries && HasArticleInvalidPhotometries(luminaire))
            {
                WriteUldLog(ErrorClass.Warning,
                    "Unable to create and/or send ULD.",
                    new Exception("Article has invalid photometry."),
                    luminaire);

                return;
            }

            try
            {
                var uldProduct = CreateComplexULD(luminaire: luminaire, allowInvalidPhotometries: allowInvalidPhotometries, cloneLum: cloneArticle);

                using (var uldCreator = new ULDCreatorClass())
                {
                    uldCreator.Product = uldProduct;
                    uldCreator.SendToProject();
                }
            }
            catch (Exception ex)
            {
                // WriteUldLog adds the key "LOGSTATUS" with the value "LOGGED" to every exception
                // it writes; finding it means the failure is already recorded.
                if (ex.Data != null && ex.Data.Contains("LOGSTATUS") && ((string)ex.Data["LOGSTATUS"] == "LOGGED"))
                {
                    return;
                }
                
                WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", ex, luminaire);
            }
        }
        
        /// <summary>
        /// Accepts any object, but only an Article is processed; anything else, including null,
        /// returns silently. This overload logs an invalid photometry as an error, and then the
        /// Article overload runs the same check again.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void CreateULDAndSendToProject(object luminaire, bool allowInvalidPhotometries = false, bool cloneArticle = true)
        {
            try
            {
                if (luminaire != null && luminaire is Article)
                {
                    if (!allowInvalidPhotometries && HasArticleInvalidPhotometries(luminaire as Article))
                    {
                        WriteUldLog(ErrorClass.Error,
                            "Unable to create and/or send ULD.",
                            new Exception("Article has invalid photometry."), luminaire);

                        return;
                    }

                    CreateULDAndSendToProject(luminaire as Article, allowInvalidPhotometries, cloneArticle);
                }
            }
            catch (Exception ex)
            {
                if (ex.Data != null && ex.Data.Contains("LOGSTATUS") && ((string)ex.Data["LOGSTATUS"] == "LOGGED"))
                {
                    return;
                }

                WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", ex, luminaire);
            }
        }

        /// <summary>
        /// Same build path as sending, but it returns the product bytes from SaveSafeArray. Null is
        /// returned on invalid photometry or on any failure, and the failure is logged unless it
        /// was already logged.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static byte[] CreateULDAndReturnSafearray(
            Article luminaire, bool allowInvalidPhotometries = false, bool cloneArticle = true
        )
        {
            try
            {
                if (!allowInvalidPhotometries && HasArticleInvalidPhotometries(luminaire))
                {
                    WriteUldLog(ErrorClass.Warning,
                        "Unable to create and/or send ULD.",
                        new Exception("Article has invalid photometry."), luminaire);

                    return null;
                }

                var uldProduct = CreateComplexULD(
                    luminaire: luminaire, allowInvalidPhotometries: allowInvalidPhotometries, cloneLum: cloneArticle
                );

                return (byte[])uldProduct.SaveSafeArray();
            }
            catch (Exception ex)
            {
                if (ex.Data != null && ex.Data.Contains("LOGSTATUS") && ((string)ex.Data["LOGSTATUS"] == "LOGGED"))
                {
                    return null;
                }

                WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", ex, luminaire);

                return null;
            }
        }
        
        /// <summary>
        /// Builds a test product whose ArticleID is a negative counter stored in the tool settings.
        /// The counter restarts at -1 on the first test of a new day and otherwise goes down by one
        /// with each test. Example: a stored -3 from earlier today gives -4; on a first-ever run
        /// both defaults apply, so -1 becomes -2.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void CreateTestULDAndSendToProject(Article luminaire, bool allowInvalidPhotometries = false, bool cloneArticle = true)
        {
            if (!allowInvalidPhotometries && HasArticleInvalidPhotometries(luminaire))
            {
                WriteUldLog(ErrorClass.Warning,
                    "Unable to create and/or send ULD.",
                    new Exception("Article has invalid photometry."), luminaire);

                return;
            }

            int idx = ToolSettingsAccess.GetOptionSave("TestID", -1);

            DateTime lastTest = ToolSettingsAccess.GetOptionSave("LastLuminaireTest", DateTime.Now);

            // Only the date parts are compared, so tests on the same calendar day keep counting
            // down.
            if (lastTest.Date < DateTime.Now.Date)
            {
                idx = -1;
            }
            else
            {
                idx--;
            }

            // A failure to save the settings is logged, but the test product is still built and
            // sent.
            try
            {
                ToolSettingsAccess.SetOption("LastLuminaireTest", DateTime.Now);
                ToolSettingsAccess.SetOption("TestID", idx);

                ToolSettingsAccess.SaveSettings();
            }
            catch (Exception ex)
            {
                WriteUldLog(ErrorClass.Error, "Unable to create and/or send a Test-ULD.", ex, luminaire);
                // no action required
            }

            using (var uldCreator = new ULDCreatorClass())
            {
                try
                {
                    var uldProduct = CreateComplexULD(luminaire, allowInvalidPhotometries, cloneArticle);

                    uldCreator.Product = uldProduct;
                    // Overwrites whatever ArticleID CreateComplexULD assigned with the test
                    // counter.
                    uldProduct.ArticleID = idx;
                }
                catch (Exception ex)
                {
                    WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", ex, luminaire);
                    return;
                }

                // Sending is outside the try block, so its exceptions go to the caller and are not
                // logged here.
                uldCreator.SendToProject();
                Console.WriteLine(idx);
            }
        }
        
        /// <summary>
        /// Writes the product to the given path. Unlike the send methods, it has no catch block, so
        /// build or save failures reach the caller.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void CreateULDAndSaveToFile(
            Article luminaire, string fileName, bool allowInvalidPhotometries = false, bool cloneArticle = true
        )
        {
            if (!allowInvalidPhotometries && HasArticleInvalidPhotometries(luminaire))
            {
                WriteUldLog(ErrorClass.Warning,
                    "Unable to create and/or send ULD.",
                    new Exception("Article has invalid photometry."), luminaire);

                return;
            }

            using (var uldCreator = new ULDCreatorClass())
            {
                var uldProduct =
                    CreateComplexULD(luminaire: luminaire, allowInvalidPhotometries: allowInvalidPhotometries,
                        cloneLum: cloneArticle);

                uldCreator.Product = uldProduct;
                uldCreator.SaveULD(fileName);
            }
        }
        
        #endregion

        /// <summary>
        /// Finds one photometry file for a module. The first PhotometricGeometry with an LDC in the
        /// module's own geometries wins at once. Otherwise each channel is scanned: equipment with
        /// a file counts once and ends that channel's scan, while every lamp with a file counts.
        /// The last file found is returned only if the count equals the channel count, so two
        /// channels with one equipment file each return the second file.
        /// </summary>
        private static File GetModuleLDC(Module module)
        {
            File file = null;

            if (module == null)
                return null;

            int count = 0;

            foreach (Geometry geo in module.Geometries)
            {
                PhotometricGeometry photGeo = geo as PhotometricGeometry;
                if (photGeo != null)
                {
                    if (photGeo.LDC != null)
                        return photGeo.LDC;
                }
            }

            foreach (Channel ch in module.Channels)
            {
                foreach (Geometry geo in ch.Geometries)
                {
                    Equipment equip = geo as Equipment;
                    if (equip != null)
                    {
                        // The break ends the scan of this channel after the first equipment that
                        // has a file.
                        if (equip.PhotometryFile != null)
                        {
                            file = equip.PhotometryFile;
                            count++;
                            break;
                        }
                    }
                    else
                    {
                        LampGeometry lamp = geo as LampGeometry;

                        if (lamp != null)
                        {
                            if (lamp.PhotometryFile != null)
                            {
                                file = lamp.PhotometryFile;
                                count++;
                            }
                        }
                    }
                }
            }

            // A module with no channels and no LDC gives a count of 0, which matches, and returns
            // the still-null file.
            if (count == module.Channels.Count)
                return file;
            return null;
        }

        /// <summary>
        /// Builds a text entry with a timestamp, application version, class, caption, article or
        /// lamp identity and exception details, then appends it to a per-application log file.
        /// Every failure inside is swallowed, so logging never throws to its caller.
        /// </summary>
        private static void WriteUldLog(ErrorClass errorClass, string caption, Exception ex, object luminaireStructureObject)
        {
            try
            {
                // Checked first, so entries below the threshold cost no file access.
                if (errorClass < _minErrorClass)
                    return;

                // The folder is created on demand, so the first entry also creates the directory.
                string logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RalneRen"
                );
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }

                // Written to the RalneRen folder under My Documents, one file per product name; the
                // folder is created on demand.
                string uldLog = Path.Combine(logPath, Application.ProductName + "UldEngine.log");
                StringBuilder logBuilder = new StringBuilder();
                logBuilder.AppendLine("----------------------------------------------------------------------");
                // The local time is converted to UTC before formatting.
                logBuilder.AppendLine("Timestamp: " + DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd hh:mm:ss UTC"));
                logBuilder.AppendLine("ApplicationVersion: " + Application.ProductVersion);
                logBuilder.AppendLine("Errorclass: " + errorClass);
                logBuilder.AppendLine("Caption: " + caption);

                // Only Article and LampGeometry add an identity line; any other object passed in
                // adds none.
                if (luminaireStructureObject != null)
                {
                    if (luminaireStructureObject is Article)
                    {
                        logBuilder.AppendLine("Article: " + (((Article)luminaireStructureObject).InternalIdentifier ?? "<information not available>"));
                    }

                    if (luminaireStructureObject is LampGeometry)
                    {
                        logBuilder.AppendLine("Lamp: " + (((LampGeometry)luminaireStructureObject).GetName(0) ?? "<information not available>"));
                    }
                }

                if (ex != null)
                {
                    logBuilder.AppendLine("Errormessage: " + ex.Message);
                    logBuilder.AppendLine("Source: " + ex.Source);
                    logBuilder.AppendLine("StackTrace: " + ex.StackTrace);
                    logBuilder.AppendLine("MethodeName: " +
                                                  (ex.TargetSite != null
                                                      ? ex.TargetSite.Name
                                                      : "<information not available>"));
                    logBuilder.AppendLine("AssemblyName: " +
                                                  (ex.TargetSite != null
                                                      ? ex.TargetSite.Module.Assembly.FullName
                                                      : "<information not available>"));
                    // Indexing [0] throws when the assembly has no file version attribute; the
                    // inner catch writes a placeholder instead of losing the entry.
                    try
                    {
                        logBuilder.AppendLine("AssemblyFileVersion: " +
                                                      (ex.TargetSite != null
                                                          ? ((AssemblyFileVersionAttribute)ex
                                                              .TargetSite.Module.Assembly.GetCustomAttributes(
                                                                  typeof(AssemblyFileVersionAttribute),
                                                                  false)[0]).Version
                                                          : "<information not available>"));
                    }
                    catch
                    {
                        logBuilder.AppendLine("AssemblyFileVersion: <information not available>");
                    }

                    logBuilder.AppendLine("AssemblyFromGAC: <information not available>");
                }

                logBuilder.AppendLine("----------------------------------------------------------------------");
                logBuilder.AppendLine();

                // Only the file append is inside the lock; the entry text is built outside it.
                using (WriteUldLogLock.EnterScope())
                {
                    System.IO.File.AppendAllText(uldLog, logBuilder.ToString());
                }

                // The tag is added after the write succeeds, so callers skip logging the same
                // exception again. If the key is already present, Add throws, and the outer catch
                // swallows that after the entry has been written.
                if (ex != null)
                {
                    ex.Data.Add("LOGSTATUS", "LOGGED");
                }
            }
            catch { }
        }

        /// <summary>
        /// Decodes the stored picture, converts it with CreateCompliantImage and returns it encoded
        /// as JPEG bytes. CMYK images go through the conversion twice, the second time on the
        /// result of the first, while other images go through it once.
        /// </summary>
        private static byte[] CreateCompliantArticlePicture(File articlePicture)
        {
            using (var originalImage = articlePicture.BinaryContent.ByteToImage())
            {
                if (originalImage.IsCMYK())
                {
                    using (var rgb = originalImage.CreateCompliantImage())
                    {
                        originalImage.Dispose();
                        using (var compliantImage = rgb.CreateCompliantImage())
                        {
                            rgb.Dispose();
                            return compliantImage.ImageToByte(ImageFormat.Jpeg);
                        }
                    }
                }

                using (var compliantImage = originalImage.CreateCompliantImage())
                {
                    originalImage.Dispose();
                    return compliantImage.ImageToByte(ImageFormat.Jpeg);
                }
            }
        }
    }
}
