using Dial.ExcelLibrary.Facializing.Abstractions;
using Dial.ExcelLibrary.Modeling;

namespace Dial.ExcelLibrary.Facializing;

/// <summary>
/// Provides methods for retrieving and managing metadata associated with an Excel worksheet, including used row and
/// column indices, available worksheet names, and cell activation operations.
/// </summary>
/// <remarks>The Metadata class enables querying the structure of an Excel workbook and controlling cell activation
/// within worksheets. All methods operate on the state of the associated Excel library model and target the currently
/// selected worksheet unless otherwise specified. Indices are returned as one-based values, consistent with Excel's
/// conventions. This class is typically used for inspecting or manipulating worksheet metadata in Excel automation
/// scenarios.</remarks>
public class Metadata : IMetadata
{
    /// <summary>
    /// Every query reads the model's current worksheet at call time, so results follow later
    /// worksheet selections.
    /// </summary>
    private readonly ExcelLibraryModel _excelLibraryModel;

    /// <summary>
    /// Initializes a new instance of the Metadata class using the specified Excel library model.
    /// </summary>
    /// <param name="excelLibraryModel">The Excel library model that provides access to the workbook and related operations.</param>
    public Metadata(ExcelLibraryModel excelLibraryModel)
    {
        _excelLibraryModel = excelLibraryModel;
    }

    /// <inheritdoc cref="IMetadata.GetUsedRowIndices()"/>
    public IEnumerable<int>? GetUsedRowIndices()
    {
        var worksheet = _excelLibraryModel.CurrentWorksheet;
        // Returns null, not an empty sequence, when no worksheet is current. The query is
        // deferred, so the rows are read only when the result is enumerated.
        return worksheet?.RowsUsed().Select(x => x.RowNumber());
    }

    /// <inheritdoc cref="IMetadata.GetUsedColumnIndices()"/>
    public IEnumerable<int>? GetUsedColumnIndices()
    {
        var worksheet = _excelLibraryModel.CurrentWorksheet;
        return worksheet?.ColumnsUsed().Select(x => x.ColumnNumber());
    }

    /// <inheritdoc cref="IMetadata.GetCurrentWorksheet()"/>
    public string GetCurrentWorksheet()
    {
        if (_excelLibraryModel.CurrentWorksheet is not null)
        {
            return _excelLibraryModel.CurrentWorksheet.Name;
        }

        return string.Empty;
    }

    /// <inheritdoc cref="IMetadata.GetWorksheetNames()"/>
    public IEnumerable<string> GetWorksheetNames()
    {
        return _excelLibraryModel.GetWorksheetNames();
    }

    /// <inheritdoc cref="IMetadata.SetActiveCell(string, string)"/>
    public void SetActiveCell(string worksheetName, string excelAddress)
    {
        // The tabs are updated first so that this sheet is the only active and selected tab. The
        // model's current worksheet used by Read, Write and Configure is not changed.
        SetActiveWorksheet(worksheetName);
        _excelLibraryModel.SpreadsheetDocument.Worksheet(worksheetName)
            .Cell(excelAddress).SetActive();
        // This scrolls the saved view so that the active cell is the top-left visible cell. If
        // there is no active cell, the address is set to null.
        _excelLibraryModel.SpreadsheetDocument.Worksheet(worksheetName).SheetView.TopLeftCellAddress =
            _excelLibraryModel.SpreadsheetDocument.Worksheet(worksheetName).ActiveCell?.Address;
    }

    /// <inheritdoc cref="IMetadata.SetActiveCell(string, int, int)"/>
    public void SetActiveCell(string worksheetName, int columnIndex, int rowIndex)
    {
        // The tabs are updated first so that only this sheet is active and selected; the model's
        // current worksheet is left as it is.
        SetActiveWorksheet(worksheetName);
        _excelLibraryModel.SpreadsheetDocument.Worksheet(worksheetName).Cell(rowIndex, columnIndex)
            .SetActive();
        _excelLibraryModel.SpreadsheetDocument.Worksheet(worksheetName).SheetView.TopLeftCellAddress =
            _excelLibraryModel.SpreadsheetDocument.Worksheet(worksheetName).ActiveCell?.Address;
    }

    private void SetActiveWorksheet(string worksheetName)
    {
        foreach (var ws in _excelLibraryModel.SpreadsheetDocument.Worksheets)
        {
            // The comparison is ordinal and case-sensitive, so a name that differs only in case
            // matches no sheet and leaves every tab cleared.
            var active = ws.Name.Equals(worksheetName);
            // Both flags are written for every sheet, including false, so the previously active
            // tab is switched off.
            ws.SetTabActive(active);
            ws.SetTabSelected(active);
        }
    }
}
