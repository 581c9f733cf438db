using ClosedXML.Excel;
using Dial.ExcelLibrary.Facializing.Abstractions;

namespace Dial.ExcelLibrary.Facializing;

/// <summary>
/// Provides methods for reading cell values from Excel files using the ClosedXML library.
/// </summary>
public class ExcelCellValueReader : IExcelCellValueReader
{
    /// <inheritdoc cref="IExcelCellValueReader.ReadingCells(string)"/>
    public IEnumerable<string> ReadingCells(string filePath)
    {
        // This is an iterator, so the file is opened on the first MoveNext, not at call time. The
        // workbook stays open until enumeration ends or the enumerator is disposed.
        using var workbook = new XLWorkbook(filePath);
        var cellValues = workbook.Worksheets
            .SelectMany(worksheet => worksheet.RowsUsed())
            .SelectMany(row => row.CellsUsed())
            .Select(cell => cell.Value.ToString());
        
        foreach (var cellValue in cellValues)
        {
            yield return cellValue;
        }
    }
}
