using ClosedXML.Excel;

namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// Reads or changes the style of the targeted cell.
/// </summary>
public interface IConfigureValueStage
{
    /// <summary>Returns the cell's style, or null when no worksheet is current.</summary>
    IXLStyle? GetStyle();

    /// <summary>Applies a style to the cell.</summary>
    void SetStyle(IXLStyle newStyleModel);
}
