using ClosedXML.Excel;
using Dial.ExcelLibrary.Facializing.Abstractions;
using Dial.ExcelLibrary.Modeling;

namespace Dial.ExcelLibrary.Facializing;

/// <summary>
/// Provides configuration stages for modifying cell styles within an Excel library model, allowing users to target
/// specific cells and update their formatting.
/// </summary>
/// <remarks>The ConfigureStages class is intended for scenarios where fluent configuration of cell styles is
/// required, such as when preparing Excel documents for export or presentation. Cell targeting is performed by
/// specifying either column and row indices or an Excel address string. After targeting a cell, the style can be
/// retrieved or updated using the corresponding methods. Instances of this class are typically created and managed by
/// the Excel document and are not designed for independent instantiation.</remarks>
public class ConfigureStages : IConfigureCellStage, IConfigureValueStage
{
    /// <summary>
    /// One instance serves every Configure call of a document, so the target set by TheCell stays
    /// in place until the next TheCell, and a later style call without a new TheCell hits the same
    /// cell.
    /// </summary>
    private readonly ExcelLibraryModel _excelLibraryModel;
    private int _columnIndex;
    private string? _excelAddress;
    private int _rowIndex;

    /// <summary>
    /// Initializes a new instance of the ConfigureStages class using the specified Excel library model.
    /// </summary>
    /// <param name="excelLibraryModel">The Excel library model to be used for configuring worksheet stages. Cannot be null.</param>
    public ConfigureStages(ExcelLibraryModel excelLibraryModel)
    {
        _excelLibraryModel = excelLibraryModel;
    }

    /// <summary>
    /// Targets the worksheet cell specified by the given column and row indices for configuration.
    /// </summary>
    /// <param name="columnIndex">The one-based index of the column that identifies the cell to configure.</param>
    /// <param name="rowIndex">The one-based index of the row that identifies the cell to configure.</param>
    /// <returns>An IConfigureValueStage instance representing the targeted cell, allowing further configuration of cell values
    /// and formatting.</returns>
    public IConfigureValueStage TheCell(int columnIndex, int rowIndex)
    {
        _columnIndex = columnIndex;
        _rowIndex = rowIndex;
        // Clearing the address is required because GetTargetCell prefers a non-empty address over
        // the indices; without it an earlier address target would keep winning.
        _excelAddress = null;
        return this;
    }

    /// <summary>
    /// Provides access to the value configuration stage for the cell at the specified Excel address.
    /// </summary>
    /// <param name="excelAddress">The Excel address of the cell to configure, using standard spreadsheet notation (such as "B3").</param>
    /// <returns>An IConfigureValueStage instance for configuring the value of the specified cell.</returns>
    public IConfigureValueStage TheCell(string excelAddress)
    {
        // The indices are left as they are: a non-empty address takes precedence, while a null or
        // empty address falls back to the last indices set.
        _excelAddress = excelAddress;
        return this;
    }

    /// <summary>
    /// Retrieves the style information for the targeted cell in the current worksheet.
    /// </summary>
    /// <remarks>The returned style reflects the cell's formatting properties. Modifying the returned object
    /// does not change the cell's style unless the corresponding setter method is used.</remarks>
    /// <returns>The style of the targeted cell, or null if the current worksheet is not
    /// available.</returns>
    public IXLStyle? GetStyle()
    {
        return GetTargetCell()?.Style;
    }

    /// <summary>
    /// Applies the specified style to the targeted cell in the active worksheet.
    /// </summary>
    /// <remarks>If the current worksheet or target cell cannot be determined, no action is taken. This method
    /// does not create a new worksheet or cell if they do not exist.</remarks>
    /// <param name="newStyleModel">The style settings to apply to the target cell. All properties of the style, including font, alignment, border,
    /// fill, number format, and protection, are copied to the cell.</param>
    public void SetStyle(IXLStyle newStyleModel)
    {
        var cell = GetTargetCell();
        if (cell is null)
        {
            return;
        }

        var style = cell.Style;
        style.Font = newStyleModel.Font;
        style.Alignment = newStyleModel.Alignment;
        style.Border = newStyleModel.Border;
        style.Fill = newStyleModel.Fill;
        style.NumberFormat = newStyleModel.NumberFormat;
        style.Protection = newStyleModel.Protection;
        cell.Style = newStyleModel;
    }

    /// <summary>
    /// Returns null only when no worksheet is current; otherwise ClosedXML hands back the cell even
    /// if it holds no content.
    /// </summary>
    private IXLCell? GetTargetCell()
    {
        // The worksheet is read when the style is used, not when the cell was targeted, so
        // switching worksheets in between styles the same address on the newly current sheet.
        var worksheet = _excelLibraryModel.CurrentWorksheet;
        // ClosedXML takes (row, column), the reverse of TheCell(column, row).
        return string.IsNullOrEmpty(_excelAddress)
            ? worksheet?.Cell(_rowIndex, _columnIndex)
            : worksheet?.Cell(_excelAddress);
    }
}
