/*
 * Turns lighting articles into photometry file models. Parse validates the input and reads the
 * article's data items. It loads one M4D description per article and one M3D description per data
 * item, then wraps each item in a StructureDto. For every LEO it builds LDT and/or IES models
 * according to the file-type flags. ProcessLampData fills in photometric data, geometry,
 * C-heights, file path and lamp or channel information for each lamp data. The parameterless
 * constructor builds its own logger, writing to a dated file in a platform-specific folder, or to
 * the console when a debugger is attached.
 */
using Dial.FilepathGenerator.FilepathGeneration.Structure;
using Dial.FilepathGenerator.FilepathGeneration.Structure.Abstractions;
using Dial.Infrastructure.Logging;
using Dial.Infrastructure.Logging.Impl;
using Dial.PhotometryExport.Import.Abstractions;
using Dial.PhotometryExport.Import.Structure.Abstractions.System;
using Dial.PhotometryExport.Import.Structure.Structure;
using Dial.PhotometryExport.Import.Structure.System;
using Dial.PhotometryExport.Model;
using Dial.PhotometryExport.Model.Enumerations;
using Structure;

namespace Dial.PhotometryExport.Import.Structure;

public class StructureImporter : IImporter<Article>
{
    private readonly ILogger _logger;
    private readonly ModelHandler _modelHandler;
    private readonly GeometryHandler _geometryHandler;
    private readonly LightSourceHandler _lightSourceHandler;
    private readonly IStructureFilepathGenerator _structureFilepathGenerator;

    /// <summary>
    /// Takes every collaborator from the caller; the public constructors delegate here or build the
    /// same set themselves.
    /// </summary>
    internal StructureImporter(
        ILoggerFactory loggerFactory,
        ModelHandler modelHandler,
        GeometryHandler geometryHandler,
        LightSourceHandler lightSourceHandler,
        IStructureFilepathGenerator structureFilepathGenerator)
    {
        _logger = loggerFactory.CreateForType<StructureImporter>();
        _modelHandler = modelHandler;
        _geometryHandler = geometryHandler;
        _lightSourceHandler = lightSourceHandler;
        _structureFilepathGenerator = structureFilepathGenerator;
    }

    /// <summary>
    /// Resolving the log path creates the log directory at construction time, and throws on
    /// platforms other than Windows and Unix.
    /// </summary>
    public StructureImporter()
    {
        var loggerFactory = GetLoggerFactory(new DebuggerProvider(), new EnvironmentProvider(), new DirectoryProvider());
        _logger = loggerFactory.CreateForType<StructureImporter>();
        _modelHandler = new ModelHandler(loggerFactory);
        _geometryHandler = new GeometryHandler();
        _lightSourceHandler = new LightSourceHandler();
        _structureFilepathGenerator = new StructureFilepathGenerator();
    }

    public StructureImporter(ILoggerFactory loggerFactory) : this(loggerFactory, new ModelHandler(loggerFactory),
        new GeometryHandler(), new LightSourceHandler(), new StructureFilepathGenerator())
    {
    }

    /// <summary>
    /// The file name carries the current UTC date, so a new file starts at UTC midnight rather than
    /// local midnight. The directory is created on every call; creating one that already exists is
    /// a no-op in .NET.
    /// </summary>
    internal string GetLogFilePath(IEnvironmentProvider environmentProvider, IDirectoryProvider directoryProvider)
    {
        string logFilePath;

        if (environmentProvider.GetCurrentPlatformId() == PlatformID.Win32NT)
        {
            logFilePath =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "ExampleLighting",
                    "Logs",
                    "Photometry Export",
                    $"{DateTime.UtcNow:yyyy_MM_dd}_ExampleLighting_PhotometryExport_Log.txt");
        }
        else if (environmentProvider.GetCurrentPlatformId() == PlatformID.Unix)
        {
            logFilePath =
                Path.Combine(
                    "/var",
                    "log",
                    "ExampleLighting",
                    "Photometry_Export",
                    $"{DateTime.UtcNow:yyyy_MM_dd}_ExampleLighting_PhotometryExport_Log.txt");
        }
        else
        {
            throw new InvalidOperationException($"The current operation system is not supported. Only Windows and UNIX based operating systems are supported.");
        }

        var logDirectory = directoryProvider.GetDirectoryNameThrows(logFilePath);
        directoryProvider.CreateDirectory(logDirectory);

        return logFilePath;
    }

    /// <summary>
    /// The log path, and so the directory, is resolved even when the console logger is chosen.
    /// </summary>
    internal ILoggerFactory GetLoggerFactory(
        IDebuggerProvider debuggerProvider,
        IEnvironmentProvider environmentProvider,
        IDirectoryProvider directoryProvider)
    {
        var logFilePath = GetLogFilePath(environmentProvider, directoryProvider);
        return debuggerProvider.IsDebuggerAttached()
            ? new ConsoleLoggerFactory()
            : new SimpleTextLoggerFactory(logFilePath);
    }

    /// <summary>
    /// Defaults to LDT output on the Desktop when no settings are given. Because this method
    /// yields, each article is parsed only when enumeration reaches it, and errors surface then
    /// rather than at the call.
    /// </summary>
    public IEnumerable<PhotometryFileModel> Parse(IEnumerable<Article> products, ExportSettings exportSettings = null)
    {
        exportSettings ??= new ExportSettings(
            FileType.Ldt,
            string.Empty,
            new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)),
            0,
            false,
            true,
            0);

        foreach (var equipment in products.SelectMany(product => Parse(product, exportSettings)))
        {
            yield return equipment;
        }
    }

    /// <summary>
    /// Unlike the overload above, this runs eagerly and returns a filled list, so validation errors
    /// throw at the call.
    /// </summary>
    public IEnumerable<PhotometryFileModel> Parse(Article article, ExportSettings exportSettings = null)
    {
        exportSettings ??= new ExportSettings(
            FileType.Ldt,
            string.Empty,
            new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)),
            0,
            false,
            true,
            0);

        ValidateArguments(article, exportSettings.FileType);

        var returnValue = new List<PhotometryFileModel>();

        var dataItems = ULDEngine.GetDataItems(article);

        var articleName = article.GetName(exportSettings.Lcid);
        var articleNumber = article.GetNumber(exportSettings.Lcid);
        // The M4D description is loaded once per article and shared by all its data items.
        var m4dDescr = _modelHandler.LoadM4DDescr(article.M4D?.BinaryContent, article.InternalIdentifier);
        foreach (var dataItem in dataItems)
        {
            var m3dDescr = _modelHandler.LoadM3DDescr(dataItem.Geo.M3D?.BinaryContent, article.InternalIdentifier);
            var dataItemDescr = _modelHandler.GetMatchingDataItemDescr(m4dDescr, dataItem.Geo.PartName);
            // A per-item M3D description takes precedence; the matching M4D data item description
            // is used only when that is null.
            var structureDto = new StructureDto(article, dataItem, articleName, articleNumber, m3dDescr ?? dataItemDescr);
            ProcessLeo(structureDto, exportSettings, returnValue);
        }

        return returnValue;
    }

    private void ProcessLeo(StructureDto structureDto, ExportSettings exportSettings, List<PhotometryFileModel> returnValue)
    {
        foreach (var leo in structureDto.DataItem.LEOList)
        {
            // The main LampData is added after the optionals, nulls are removed, and the list is
            // sorted by SortNo. OrderBy is stable, so entries with equal SortNo keep optionals
            // before the main one.
            var lampDataList = new List<LampData>(leo.LampDataOptionals) { leo.LampData };
            lampDataList = lampDataList
                .Where(data => data is not null)
                .OrderBy(lampData => lampData.Equip.SortNo)
                .ToList();

            // Both flags may be set, producing separate LDT and IES models for the same LEO, each
            // with its own fresh set.
            if ((exportSettings.FileType & FileType.Ldt) != 0)
            {
                returnValue.AddRange(ParseForLdt(structureDto, lampDataList, new HashSet<PhotometryFileModel>(), leo, exportSettings));
            }

            if ((exportSettings.FileType & FileType.Ies) != 0)
            {
                returnValue.AddRange(ParseForIes(structureDto, lampDataList, new HashSet<PhotometryFileModel>(), leo, exportSettings));
            }
        }
    }

    /// <summary>
    /// The file-type check runs first, so bad flags throw even when the article is also null.
    /// </summary>
    internal void ValidateArguments(Article article, FileType fileType)
    {
        if ((fileType & FileType.Ldt) == 0 && (fileType & FileType.Ies) == 0)
        {
            _logger.Error("Invalid file-type flag detected; Parsing aborted.");
            throw new InvalidOperationException("Invalid file-type flag detected; Parsing aborted.");
        }
        if (article == null)
        {
            _logger.Error("Article may not be null; Parsing aborted.");
            throw new InvalidOperationException("Article may not be null; Parsing aborted.");
        }
    }

    /// <summary>
    /// Creates a separate model per lamp data, each starting with the LEO's LDC data and the
    /// headers.
    /// </summary>
    internal IEnumerable<PhotometryFileModel> ParseForIes(
        StructureDto structureDto,
        IList<LampData> lampDataList,
        HashSet<PhotometryFileModel> fileModels,
        LEO leo,
        ExportSettings exportSettings)
    {
        foreach (var lampData in lampDataList)
        {
            var fileModel = new PhotometryFileModel
            {
                OverwriteDateAndOperator = exportSettings.OverwriteDateAndOperator,
            };

            LoadHeaders(
                structureDto.Manufacturer,
                structureDto.ArticleName,
                structureDto.ArticleNumber,
                fileModel);

            fileModel.PhotometryData = leo.LightEmittingSurface.LDC.BinaryContent;
            ProcessLampData(fileModel, structureDto,
                leo, lampData, fileModels, exportSettings, FileType.Ies);
        }

        return fileModels;
    }

    /// <summary>
    /// A single model is shared across all lamp data of the LEO. Each iteration resets its
    /// photometry data to the LEO's LDC before ProcessLampData, which either writes into this
    /// shared instance or clones it.
    /// </summary>
    internal IEnumerable<PhotometryFileModel> ParseForLdt(
        StructureDto structureDto,
        IList<LampData> lampDataList,
        HashSet<PhotometryFileModel> fileModels,
        LEO leo,
        ExportSettings exportSettings)
    {
        var fileModel = new PhotometryFileModel
        {
            OverwriteDateAndOperator = exportSettings.OverwriteDateAndOperator,
        };

        LoadHeaders(
                structureDto.Manufacturer,
                structureDto.ArticleName,
                structureDto.ArticleNumber,
                fileModel);

        foreach (var lampData in lampDataList)
        {
            fileModel.PhotometryData = leo.LightEmittingSurface.LDC.BinaryContent;
            ProcessLampData(fileModel, structureDto, leo, lampData, fileModels, exportSettings, FileType.Ldt);
        }

        return fileModels;
    }

    internal void ProcessLampData(
        PhotometryFileModel fileModel,
        StructureDto structureDto,
        LEO leo,
        LampData lampData,
        HashSet<PhotometryFileModel> fileModels,
        ExportSettings exportSettings,
        FileType fileType)
    {
        fileModel.ExportFileTypes = fileType;
        // The settings rotation is used only when it is above double.Epsilon. So 0 or a negative
        // value falls back to the LEO's LDC rotation, while 90 is used as given.
        fileModel.G0Rotation = exportSettings.G0Rotation > double.Epsilon ? exportSettings.G0Rotation : leo.LightEmittingSurface.LDCRotation;

        var equipModel = new EquipmentModel();

        //- light source section -
        var photometricData = _lightSourceHandler.GetPhotometricData(leo, lampData);
        // When the lamp's photometric data differs from the current data, later steps write to a
        // clone rather than to the instance passed in.
        if (!fileModel.PhotometryData.SequenceEqual(photometricData))
        {
            fileModel = fileModel.Clone();
            fileModel.PhotometryData = photometricData;
        }

        fileModel.EquipmentModels.Add(equipModel);
        //- end -

        //- geometry section -
        _geometryHandler.LoadGeometries(structureDto, leo, fileModel, exportSettings.UseLeoShapeAsCaseShape);
        //- end -

        //- c-heights -
        _lightSourceHandler.LoadCHeights(leo, fileModel);

        // If no path can be built from the pattern, FilePath keeps its earlier value.
        if (_structureFilepathGenerator.TryGetFilepath(exportSettings.Pattern, structureDto.Article, lampData, exportSettings.FolderPath.FullName, out var filePath, exportSettings.Lcid))
        {
            fileModel.FilePath = filePath;
        }

        // A lamp yields one model added to the set. A module is handled per channel by
        // LoadChannel, and lamp data with neither adds nothing here.
        if (lampData.Lamp is not null)
        {
            //- handling light source section -
            _lightSourceHandler.LoadLightSourceInformation(lampData, equipModel);
            //- end -

            //- handling equipment section -
            _lightSourceHandler.LoadEquipmentInformation(lampData, equipModel);
            //- end -

            fileModels.Add(fileModel);
        }
        else if (lampData.Module is not null)
        {
            foreach (var channel in lampData.Module.Channels)
            {
                if (channel.Lamp.PhotometryFile != null)
                {
                    // The path from the earlier lookup is passed by reference as the starting
                    // value, and FilePath changes only when this lookup succeeds.
                    if (_structureFilepathGenerator.TryGetFilepath(exportSettings.Pattern, structureDto.Article, channel,
                            exportSettings.FolderPath.FullName, ref filePath, exportSettings.Lcid))
                    {
                        fileModel.FilePath = filePath;
                    }
                }

                _lightSourceHandler.LoadChannel(lampData.Module, channel, equipModel, fileModel, fileModels, photometricData, lampData.Equip.NoLamps);
            }
        }
    }

    internal void LoadHeaders(string manufacturer, string articleName, string articleNumber, PhotometryFileModel fileModel)
    {
        fileModel.ArticleName = articleName;
        fileModel.ArticleNumber = articleNumber;
        fileModel.Manufacturer = manufacturer;
    }
}
