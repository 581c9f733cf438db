namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// The structure of the workbook and the active cell of its worksheets.
/// </summary>
public interface IMetadata
{
    /// <summary>Returns the one-based numbers of the used rows of the current worksheet, or null when none is current.</summary>
    IEnumerable<int>? GetUsedRowIndices();

    /// <summary>Returns the one-based numbers of the used columns of the current worksheet, or null when none is current.</summary>
    IEnumerable<int>? GetUsedColumnIndices();

    /// <summary>Returns the name of the current worksheet, or an empty string.</summary>
    string GetCurrentWorksheet();

    /// <summary>Returns the names of the worksheets.</summary>
    IEnumerable<string> GetWorksheetNames();

    /// <summary>Makes the worksheet the active tab and the cell at the address its active cell.</summary>
    void SetActiveCell(string worksheetName, string excelAddress);

    /// <summary>Makes the worksheet the active tab and the cell at the column and row its active cell.</summary>
    void SetActiveCell(string worksheetName, int columnIndex, int rowIndex);
}
