namespace Dial.PlugIns.Models;

/// <summary>
/// The settings a configuration holds the same in every language.
/// </summary>
public abstract class ConfigurationSettings
{
    public string ManufacturerOpkName { get; set; }
    public string DcfGuid { get; set; }
    public string SetupGuid { get; set; }
    public bool IsUsingUniXmlExport { get; set; }
    public bool PhotometryExportDisabled { get; set; }
    public bool PdfExportDisabled { get; set; }
    public bool ComprehensiveSearch { get; set; }

    /// <summary>
    /// Internal name of the catalogue whose manufacturer information is shown when several are searched.
    /// </summary>
    public string DatabaseForManufacturerInfo { get; set; }

    /// <summary>
    /// LCIDs the application is offered in.
    /// </summary>
    public List<int> SupportedLanguages { get; set; }

    /// <summary>
    /// Colours as WPF colour strings, e.g. "#FF0000"; sizes in device independent pixels.
    /// </summary>
    public string HeaderColor { get; set; }
    public string Foreground { get; set; }
    public string HoverButtonForeground { get; set; }
    public string Background { get; set; }
    public string HoverButtonBackground { get; set; }
    public string LinkTextColor { get; set; }
    public double HeaderHeight { get; set; }
    public double LogoHeight { get; set; }
    public double LogoMarginLeft { get; set; }
    public double LogoMarginTop { get; set; }
    public string MenuBackground { get; set; }
    public string MenuButtonForeground { get; set; }
    public string MenuButtonBackground { get; set; }
    public string MenuButtonForegroundSelected { get; set; }
    public string MenuButtonBackgroundSelected { get; set; }
    public string PictureSearchItemBorder { get; set; }
    public string PictureSearchItemForeground { get; set; }
    public string PictureSearchItemBackground { get; set; }
    public string PictureSearchItemForegroundHover { get; set; }
    public string PictureSearchItemBackgroundHover { get; set; }

    public string PictureSearchLevel1GroupKey { get; set; }
    public string PictureSearchLevel2GroupKey { get; set; }
    public bool ShowStartPage { get; set; }
    public bool ShowStartPageInMenu { get; set; }
}
