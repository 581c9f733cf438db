/*
 * Builds a PdfArticle from a Structure.Article for one language and passes it, with the
 * manufacturer info and Font, to PdfDocument, which renders and saves the PDF. Text fields go
 * through GetLdiName, so a blank value in the requested language falls back to language 0.
 * Dimensions come from numeric attribute values read with two OleDb queries, or else from the
 * single data item's LEO size. The polar LDC chart uses the photometry file and flux of the
 * article's first non-emergency LEO. The PdfDocument is disposed and recreated after every
 * CreatePdf call, and errors are logged rather than thrown.
 */
using System.Data.OleDb;
using System.Globalization;
using Dial.Data.OleDatabases;
using Dial.PlugInComponents.Translations;
using Microsoft.Extensions.Logging;
using PdfDocument.Model;

namespace PdfDocument.StructureArticle;

public class PdfCreator
{
    /// <summary>
    /// Not readonly because CreatePdf swaps in a fresh instance after each run, so one PdfCreator
    /// can produce several PDFs in sequence.
    /// </summary>
    private PdfDocument _pdfDocument;
    private readonly PictureRepository _pictureRepository;
    private Structure.DBA _dba;
    private PdfManufacturerInfo _pdfManufacturerInfo;
    private ILogger _logger;

    public PdfCreator(Structure.DBA dba, PdfManufacturerInfo pdfManufacturerInfo, ILogger logger)
    {
        _dba = dba;
        _pdfManufacturerInfo = pdfManufacturerInfo;
        _logger = logger;
        _pdfDocument = new PdfDocument(_logger);
        _pictureRepository = new PictureRepository(_logger);
    }

    /// <summary>
    /// Passed through unchanged to PdfDocument.CreatePdfAndSaveToFile and stays null unless a
    /// caller sets it.
    /// </summary>
    public string Font { get; set; }

    /// <summary>
    /// Shows both group names.
    /// </summary>
    public void CreatePdf(Structure.Article article, int langId, string pdfFilePath)
    {
        CreatePdf(article, langId, pdfFilePath, true, true);
    }

    /// <summary>
    /// Failures while building or saving are logged and swallowed, so the caller gets no exception
    /// and the file may not exist afterwards. The finally block runs on success and failure alike,
    /// so the next call always starts with an unused PdfDocument.
    /// </summary>
    public void CreatePdf(Structure.Article article, int langId, string pdfFilePath, bool showGroup1, bool showGroup2)
    {
        try
        {
            var pdfArticle = CreatePdfArticle(article, langId, showGroup1, showGroup2);

            _pdfDocument.CreatePdfAndSaveToFile(pdfArticle, _pdfManufacturerInfo, pdfFilePath, Font, langId);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Could not create PDF");
        }
        finally
        {
            _pdfDocument?.Dispose();
            _pdfDocument = new PdfDocument(_logger);
        }
    }

    /// <summary>
    /// Fields are filled in this order. If any step throws, for example GetLdcId finding no LDC or
    /// a group subtype being absent, the error is logged and the partly filled article is returned,
    /// with that field and every later one left at its default.
    /// </summary>
    private PdfArticle CreatePdfArticle(Structure.Article article, int langId, bool showGroup1, bool showGroup2)
    {
        var pdfArticle = new PdfArticle();
        try
        {
            pdfArticle.Name = GetLdiName(() => article.GetName(langId), () => article.GetName(0));
            pdfArticle.Number = GetLdiName(() => article.GetNumber(langId), () => article.GetNumber(0));
            pdfArticle.Description = GetLdiName(() => article.GetDescription(langId), () => article.GetDescription(0));
            pdfArticle.MountigType = GetMountingType(article, langId);
            pdfArticle.IP = GetIp(article, langId);
            pdfArticle.IK = article.IkRating;
            pdfArticle.Dimensions = GetDimensions(article);
            pdfArticle.ArticlePicture = _pictureRepository.GetImageAsBase64String(article.Picture);
            var ldc = GetLdc(article);
            var equipmentFlux = GetEquipmentFlux(article);
            // The flux is the lamp flux times the equipment's lamp count, and PictureRepository
            // only applies it to the chart when it is positive.
            pdfArticle.Ldc = _pictureRepository.GetPolarLdcAsSvg(ldc, equipmentFlux);

            if (showGroup1)
            {
                // First throws when no group has this subtype, which sends control to the catch
                // below and leaves Group1, Group2 and Equipment unset.
                var group1 = article.Groups.First(g => g.NodeSubType == (int)StructureEnums.NodeSubTypes.Designapplication);
                pdfArticle.Group1 = GetLdiName(() => group1.GetName(langId), () => group1.GetName(0));
            }

            if (showGroup2)
            {
                var group2 = article.Groups.First(g => g.NodeSubType == (int)StructureEnums.NodeSubTypes.Fields);
                pdfArticle.Group2 = GetLdiName(() => group2.GetName(langId), () => group2.GetName(0));
            }

            pdfArticle.Equipment = GetEquipment(article, langId);
        }
        catch (Exception e)
        {
            _logger.LogError($"Can't create PdfArticle for article {article.ID}. {e.Message}");
        }

        return pdfArticle;
    }

    /// <summary>
    /// Prefers the fixed mounting node, otherwise uses the first optional mounting, and returns an
    /// empty string when neither exists.
    /// </summary>
    private string GetMountingType(Structure.Article article, int langId)
    {
        if (article.MountingNode != null)
        {
            return _dba.GetMountingTypeName(article.MountingNode.MountingType, article.MountingNode.DialDefined,
                langId, false);
        }

        if (article.MountingOptionalsNode != null && article.MountingOptionalsNode.Mountings.Any())
        {
            var firstMounting = article.MountingOptionalsNode.Mountings.First();
            return _dba.GetMountingTypeName(firstMounting.MountingType, firstMounting.DialDefined, langId, false);
        }

        return string.Empty;
    }

    /// <summary>
    /// Takes the name of the first IP design category in the requested language and prefixes it, so
    /// a name "65" becomes "IP65". A missing category or an empty name gives an empty string.
    /// </summary>
    private string GetIp(Structure.Article article, int langId)
    {
        var dc = article.DesignCategories.FirstOrDefault(dc => dc.NodeSubType == (int)StructureEnums.NodeSubTypes.DCIP);
        var ipCode = dc?.GetName(langId);

        if (!string.IsNullOrEmpty(ipCode))
        {
            return "IP" + ipCode;
        }

        return string.Empty;
    }

    private string GetDimensions(Structure.Article article)
    {
        // in searchinfo, all numeric values are stored in meters in all languages, not in millimeters like in the ULD Designer.
        // For easier readability, we convert them back to millimeters.
        var length = GetNumericLumSearchInfo(article.ID, "4ff360bf30b2442ea7046b50ac672eb3");
        var width = GetNumericLumSearchInfo(article.ID, "f541a542d25944b695e494d970e1c7d9");
        var height = GetNumericLumSearchInfo(article.ID, "3e76e2c678d54090ad506d147a37df5e");
        var diameter = GetNumericLumSearchInfo(article.ID, "9e40b171b6f840afa4bb35c3de401aa3");
        
        // Any missing attribute reads as 0, which makes the product 0 and rules that shape out.
        // Example: height 0.1 and diameter 0.2 make it a cylinder, formatted as "200x200x100" plus
        // the millimetre unit. When both tests pass, the cylinder format wins.
        var isCylinderShaped = height * diameter > 0;
        bool isBrickShaped = height * length * width > 0;

        if (isBrickShaped || isCylinderShaped)
        {
            return FormatDimensions(length, width, height, diameter, isCylinderShaped);
        }

        // Used when neither shape has all its values; this fallback only yields text for articles
        // with a single data item.
        return GetPreformatedDimensions(article);
    }

    /// <summary>
    /// Picks the photometry file ID for the article's main LEO and loads that file through the
    /// database accessor.
    /// </summary>
    private Structure.File GetLdc(Structure.Article article)
    {
        var leo = GetLeo(article);
        var ldcId = GetLdcId(leo);

        return _dba.GetFile(ldcId, true, false);
    }

    /// <summary>
    /// Flattens the LEOs of every data item and prefers the first one whose light-emitting surface
    /// is not marked as emergency, otherwise the first overall. With no LEOs at all, First throws.
    /// </summary>
    private Structure.LEO GetLeo(Structure.Article article)
    {
        var leoList = Structure.ULDEngine.GetDataItems(article).SelectMany(d => d.LEOList);

        Structure.LEO leo;
        if (leoList.Any(l => !l.LightEmittingSurface.Emergency))
        {
            leo = leoList.First(l => !l.LightEmittingSurface.Emergency);
        }
        else
        {
            leo = leoList.First();
        }

        return leo;
    }

    /// <summary>
    /// Lamp-level photometry is only considered when the surface allows overriding. In that case
    /// the first hit wins in this order: equipment file, main lamp file, LDC inside the main
    /// module, files of optional lamps. Otherwise, or when none of these is found, the surface's
    /// own LDC is used, and if it has none the method throws, which CreatePdfArticle catches.
    /// </summary>
    private int GetLdcId(Structure.LEO leo)
    {
        if (leo.LightEmittingSurface.LampCanOverridePhotometry)
        {
            var equipment = GetEquipment(leo);
            if (equipment != null && equipment.LampCanOverridePhotometry)
            {
                if (equipment.PhotometryFile != null)
                {
                    return equipment.PhotometryFile.ID;
                }
            }

            if (leo.LampData != null && leo.LampData.Equip.LampCanOverridePhotometry && leo.LampData.Lamp != null)
            {
                if (leo.LampData.Lamp.PhotometryFile != null)
                {
                    return leo.LampData.Lamp.PhotometryFile.ID;
                }
            }

            if (leo.LampData != null && leo.LampData.Module != null && leo.LampData.Equip.LampCanOverridePhotometry &&
                leo.LightEmittingSurface.LampCanOverridePhotometry)
            {
                var ldcId = GetLdcIdFromModule(leo.LampData.Module);
                if (ldcId > 0)
                {
                    return ldcId;
                }
            }

            foreach (var lampData in leo.LampDataOptionals)
            {
                if (lampData.Equip.LampCanOverridePhotometry && lampData.Lamp != null)
                {
                    if (lampData.Lamp.PhotometryFile != null)
                    {
                        return lampData.Lamp.PhotometryFile.ID;
                    }
                }
            }
        }

        if (leo.LightEmittingSurface != null && leo.LightEmittingSurface.LDC != null)
        {
            return leo.LightEmittingSurface.LDC.ID;
        }

        throw new Exception("No LDC found.");
    }

    /// <summary>
    /// Sorts LampDataOptionals and takes the equipment of its first entry. The main LampData
    /// replaces that choice when present, and the result is null when there is neither.
    /// </summary>
    private Structure.Equipment? GetEquipment(Structure.LEO leo)
    {
        Structure.Equipment? equipment = null;

        if (leo.LampDataOptionals != null)
        {
            leo.LampDataOptionals.Sort();
            if (leo.LampDataOptionals.Count > 0)
            {
                equipment = leo.LampDataOptionals[0].Equip;
            }
        }

        if (leo.LampData != null)
        {
            equipment = leo.LampData.Equip;
        }

        return equipment;
    }

    /// <summary>
    /// Returns the ID of the first file with the LDC subtype, or 0 when none is found. Simple
    /// modules search their photometric geometries and segmented modules search every channel
    /// geometry. If that finds nothing, any module with channels gets a second search through its
    /// equipment and lamp geometries.
    /// </summary>
    private static int GetLdcIdFromModule(Structure.Module? module)
    {
        if (module is null)
        {
            return 0;
        }

        if (module.NodeSubType == (int)StructureEnums.NodeSubTypes.cModuleSimple)
        {
            foreach (var geometry in module.Geometries)
            {
                if (geometry is Structure.PhotometricGeometry)
                {
                    foreach (var file in geometry.Files)
                    {
                        if (file.NodeSubType == (int)StructureEnums.NodeSubTypes.LDC)
                        {
                            return file.ID;
                        }
                    }
                }
            }
        }
        else if (module.NodeSubType == (int)StructureEnums.NodeSubTypes.cModuleSegmented)
        {
            foreach (var channel in module.Channels)
            {
                foreach (var geometry in channel.Geometries)
                {
                    foreach (var file in geometry.Files)
                    {
                        if (file.NodeSubType == (int)StructureEnums.NodeSubTypes.LDC)
                        {
                            return file.ID;
                        }
                    }
                }
            }
        }

        if (module.Channels == null)
        {
            return 0;
        }

        foreach (var channel in module.Channels)
        {
            foreach (var geometry in channel.Geometries)
            {
                if (geometry is Structure.Equipment && geometry.Files != null)
                {
                    foreach (var file in geometry.Files)
                    {
                        if (file.NodeSubType == (int)StructureEnums.NodeSubTypes.LDC)
                        {
                            return file.ID;
                        }
                    }
                }
                else if (geometry is Structure.LampGeometry && geometry.Files != null)
                {
                    foreach (var file in geometry.Files)
                    {
                        if (file.NodeSubType == (int)StructureEnums.NodeSubTypes.LDC)
                        {
                            return file.ID;
                        }
                    }
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Example: a lamp flux of 1250.6 lm converts to 1251, because Convert.ToInt32 rounds to the
    /// nearest integer, and with NoLamps 2 it gives 2502.
    /// </summary>
    private int GetEquipmentFlux(Structure.Article article)
    {
        var leo = GetLeo(article);

        var equipment = GetEquipment(leo);

        return Convert.ToInt32(GetLampFluxFromLeo(leo)) * equipment.NoLamps;
    }

    /// <summary>
    /// Uses the main lamp's flux, or for a module the sum of one lamp flux per channel, or else the
    /// first optional lamp. Returns 0 when the LEO has none of these.
    /// </summary>
    private double GetLampFluxFromLeo(Structure.LEO leo)
    {
        if (leo.LampData != null)
        {
            if (leo.LampData.Lamp != null)
            {
                return leo.LampData.Lamp.LampData.Flux;
            }

            if (leo.LampData.Module != null)
            {
                return leo.LampData.Module.Channels.Sum(c => c.Lamp.LampData.Flux);
            }
        }

        if (leo.LampDataOptionals.Any())
        {
            return leo.LampDataOptionals.First().Lamp.LampData.Flux;
        }

        return 0;
    }

    /// <summary>
    /// Values are metres and are multiplied by 1000. A cylinder shows its diameter twice in place
    /// of length and width.
    /// </summary>
    private string FormatDimensions(double length, double width, double height, double diameter, bool isCylinder)
    {
        var result = string.Empty;

        if (isCylinder)
        {
            result =
                $"{diameter * 1000}x{diameter * 1000}x{height * 1000} {Translations.MillimeterUnit}";
        }
        else
        {
            result =
                $"{length * 1000}x{width * 1000}x{height * 1000} {Translations.MillimeterUnit}";
        }

        return result;
    }

    /// <summary>
    /// Returns the LEO size only when the article has exactly one data item. The `&amp;` evaluates
    /// both sides, so the size is computed in every case.
    /// </summary>
    private string GetPreformatedDimensions(Structure.Article article)
    {
        var lengthWidthAndDiameter = GetFirstDataItemWithLeoSizeInMilliMeter(article);
        var hasDataItem = !string.IsNullOrWhiteSpace(lengthWidthAndDiameter);

        if (Structure.ULDEngine.GetDataItems(article).Count == 1 & hasDataItem)
        {
            return lengthWidthAndDiameter + " " + Translations.MillimeterUnit;
        }

        return string.Empty;
    }

    /// <summary>
    /// Converts the first data item's LEO size from metres to whole millimetres, raises any value
    /// of zero or less to 1, and writes Y before X. Example: X 0.6, Y 1.2, Z 0.05 gives
    /// "1200x600x50".
    /// </summary>
    private string GetFirstDataItemWithLeoSizeInMilliMeter(Structure.Article article)
    {
        var dimensions = article.GetFirstDataItemWithLeoDimensionsInMeter() * 1000;
        dimensions.X = Math.Round(dimensions.X, 0);
        dimensions.Y = Math.Round(dimensions.Y, 0);
        dimensions.Z = Math.Round(dimensions.Z, 0);

        if (dimensions.X <= 0)
        {
            dimensions.X = 1;
        }

        if (dimensions.Y <= 0)
        {
            dimensions.Y = 1;
        }

        if (dimensions.Z <= 0)
        {
            dimensions.Z = 1;
        }

        return $"{dimensions.Y}x{dimensions.X}x{dimensions.Z}";
    }

    /// <summary>
    /// Resolves the attribute's numeric ID from its replication ID, then reads the article's single
    /// value for that attribute and parses it with the invariant culture. An unknown attribute or a
    /// missing row gives 0.
    /// </summary>
    private double GetNumericLumSearchInfo(int articleNodeId, string replicationId)
    {
        var attributeId = GetAttributeIdFromReplicationId(replicationId);
        if (attributeId != 0)
        {
            var strSQL = "SELECT SingleValue FROM LS_AttributeValues " +
                         "WHERE ArticleNodeID = [ArticleNodeID:] AND AttributeID = [AttributeID:]";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new("[ArticleNodeID:]", OleDbType.Integer, articleNodeId),
                new("[AttributeID:]", OleDbType.Integer, attributeId)
            };

            var data = _dba.ExecuteDBQuery(strSQL, parameters, false);
            if (data.Rows.Count > 0)
            {
                return Convert.ToDouble(data.Rows[0][0], CultureInfo.InvariantCulture);
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the first matching AttributeID, or 0 when no attribute has this replication ID,
    /// which GetNumericLumSearchInfo treats as having no value.
    /// </summary>
    private int GetAttributeIdFromReplicationId(string replicationId)
    {
        var strSQL = "SELECT AttributeID FROM LS_Attribute " +
                     "WHERE ReplicationID = [ReplicationID:]";
        var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
        {
            new("[ReplicationID:]", OleDbType.VarChar, replicationId)
        };

        var data = _dba.ExecuteDBQuery(strSQL, parameters, false);
        if (data.Rows.Count > 0)
        {
            return Convert.ToInt32(data.Rows[0][0]);
        }

        return 0;
    }

    /// <summary>
    /// Lists at most ten entries, and lamp data with neither a lamp nor a module is skipped.
    /// equipmentCount is the total number of lamp data, not the number of entries added. It drives
    /// the layout choice in the per-item methods and the extra empty entry appended when there are
    /// more than ten.
    /// </summary>
    private List<PdfEquipment> GetEquipment(Structure.Article article, int langId)
    {
        var equipment = new List<PdfEquipment>();
        var lampData = article.GetLampData();

        var equipmentCount = lampData.Count;
        foreach (var lightSource in lampData)
        {
            if (equipment.Count == 10)
            {
                break;
            }

            if (lightSource.Lamp != null)
            {
                equipment.Add(GetEquipmentForLamp(lightSource, langId, equipmentCount, article));
            }
            else if (lightSource.Module != null)
            {
                equipment.Add(GetEquipmentForModule(lightSource, langId, equipmentCount, article));
            }
        }

        if (equipmentCount > 10)
        {
            //add chevron
            equipment.Add(new PdfEquipment());
        }

        return equipment;
    }

    /// <summary>
    /// Wattage is the equipment's total load rounded to two decimals and is not multiplied by the
    /// lamp count, while flux is the rounded lamp flux times NoLamps. More than five entries use a
    /// one-line layout separated by " | ", otherwise each value goes on its own line. Example:
    /// NoLamps 2, flux 1100, load 24.5 and colour "4000k" give "24.5W | 2200lm | 4000K".
    /// </summary>
    private PdfEquipment GetEquipmentForLamp(Structure.LampData lampData, int langId, int equipmentCount,
        Structure.Article article)
    {
        var lampGeometry = lampData.Lamp;
        var lampName = GetLdiName(() => lampGeometry.GetName(langId), () => lampGeometry.GetName(0));
        var pdfEquipment = new PdfEquipment();
        var equipment = lampData.Equip;
        var emergencyLightingOnlyText = IsEmergency(equipment, article) ? " (" + Translations.EmergencyLightingOnly + ")" : "";
        
        pdfEquipment.Name = $"{equipment.NoLamps}x {lampName}{emergencyLightingOnlyText}";

        var singleItemWattage = Math.Round(equipment.TotalLoad, 2);
        var singleItemFlux = Math.Round(lampGeometry.LampData.Flux);

        if (equipmentCount > 5)
        {
            // The colour temperature is lowercased, every "k" is removed and "K" is appended, so
            // "4000K" and "4000k" both print as "4000K".
            if (!string.IsNullOrEmpty(lampGeometry.LampData.ColorTemperature))
            {
                pdfEquipment.TechnicalInfo =
                    $"{singleItemWattage}W | {equipment.NoLamps * singleItemFlux}lm | {lampGeometry.LampData.ColorTemperature.ToLower().Replace("k", "")}K";
            }
            else
            {
                pdfEquipment.TechnicalInfo = $"{singleItemWattage}W | {equipment.NoLamps * singleItemFlux}lm";
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(lampGeometry.LampData.ColorTemperature))
            {
                pdfEquipment.TechnicalInfo =
                    $"{singleItemWattage}W \r\n{equipment.NoLamps * singleItemFlux}lm \r\n{lampGeometry.LampData.ColorTemperature.ToLower().Replace("k", "")}K";
            }
            else
            {
                pdfEquipment.TechnicalInfo = $"{singleItemWattage}W \r\n{equipment.NoLamps * singleItemFlux}lm";
            }
        }

        return pdfEquipment;
    }

    /// <summary>
    /// Module wattage and flux are per module and are both multiplied by the equipment's NoLamps.
    /// The flux adds, for each channel, the channel's lamp count times its lamp flux. The layout
    /// follows the same five-entry split as for lamps, without a colour temperature.
    /// </summary>
    private PdfEquipment GetEquipmentForModule(Structure.LampData lampData, int langId, int equipmentCount,
        Structure.Article article)
    {
        var module = lampData.Module;
        var moduleName = GetLdiName(() => module.GetName(langId), () => module.GetName(0));
        var pdfEquipment = new PdfEquipment();
        var equipment = lampData.Equip;
        var emergencyLightingOnlyText = IsEmergency(equipment, article) ? " (" + Translations.EmergencyLightingOnly + ")" : "";
        
        pdfEquipment.Name = $"{equipment.NoLamps}x {moduleName}{emergencyLightingOnlyText}";

        var singleItemWattage = Math.Round(GetModulePower(module), 2);
        var singleItemFlux = Math.Round(module.Channels.Sum(c => c.Equipment.NoLamps * c.Lamp.LampData.Flux));

        if (equipmentCount > 5)
        {
            pdfEquipment.TechnicalInfo = $"{equipment.NoLamps * singleItemWattage}W | {equipment.NoLamps * singleItemFlux}lm";
        }
        else
        {
            pdfEquipment.TechnicalInfo = $"{equipment.NoLamps * singleItemWattage}W \r\n{equipment.NoLamps * singleItemFlux}lm";
        }

        return pdfEquipment;
    }

    /// <summary>
    /// Finds the first LEO whose main or optional lamp data uses equipment with the same ID and
    /// returns that LEO's surface emergency flag. Returns false when no LEO uses the equipment.
    /// </summary>
    private bool IsEmergency(Structure.Equipment equipment, Structure.Article article)
    {
        foreach (var leo in Structure.ULDEngine.GetDataItems(article).SelectMany(d => d.LEOList))
        {
            if (leo.LampData != null && leo.LampData.Equip.ID == equipment.ID)
            {
                return leo.LightEmittingSurface.Emergency;
            }

            if (leo.LampDataOptionals.Any())
            {
                foreach (var lampDataOptional in leo.LampDataOptionals)
                {
                    if (lampDataOptional.Equip.ID == equipment.ID)
                    {
                        return leo.LightEmittingSurface.Emergency;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the module's own total load when it is positive, otherwise adds lamp count times lamp
    /// power over all channels.
    /// </summary>
    private double GetModulePower(Structure.Module module)
    {
        if (module.TotalLoad > 0)
        {
            return module.TotalLoad;
        }

        return module.Channels.Sum(c => c.Equipment.NoLamps * c.Lamp.LampData.Power);
    }

    /// <summary>
    /// The fallback is invoked only when the primary value is null, empty or whitespace, and its
    /// result is returned without a further check.
    /// </summary>
    private string GetLdiName(Func<string> value, Func<string> fallback)
    {
        var result = value.Invoke();
        if (string.IsNullOrWhiteSpace(result))
        {
            return fallback.Invoke();
        }

        return result;
    }
}
