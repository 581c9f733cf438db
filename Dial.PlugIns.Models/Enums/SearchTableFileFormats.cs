namespace Dial.PlugIns.Models.Enums;

/// <summary>
/// The extension a search table file is looked for with: ".zip", ".xml", or none for Unknown.
/// </summary>
public enum SearchTableFileFormats
{
    Unknown,
    ZipFile,
    XmlFile
}
