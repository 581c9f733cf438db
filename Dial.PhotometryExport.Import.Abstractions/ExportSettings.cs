using Dial.PhotometryExport.Model.Enumerations;

namespace Dial.PhotometryExport.Import.Abstractions;

/// <summary>
/// What to export and where: the file types (Ldt, Ies or both), the file-name pattern (empty for
/// the default), the target folder, the language of the texts, whether the housing takes the
/// emitting surface's shape, whether date and operator of the files are overwritten, and a C-plane
/// rotation in degrees (0: each surface's own).
/// </summary>
public class ExportSettings
{
    public ExportSettings(
        FileType fileType,
        string pattern,
        DirectoryInfo folderPath,
        int lcid,
        bool useLeoShapeAsCaseShape,
        bool overwriteDateAndOperator,
        double g0Rotation)
    {
        FileType = fileType;
        Pattern = pattern;
        FolderPath = folderPath;
        Lcid = lcid;
        UseLeoShapeAsCaseShape = useLeoShapeAsCaseShape;
        OverwriteDateAndOperator = overwriteDateAndOperator;
        G0Rotation = g0Rotation;
    }

    public FileType FileType { get; }
    public string Pattern { get; }
    public DirectoryInfo FolderPath { get; }
    public int Lcid { get; }
    public bool UseLeoShapeAsCaseShape { get; }
    public bool OverwriteDateAndOperator { get; }
    public double G0Rotation { get; }
}
