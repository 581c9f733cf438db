namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// Reads the values of the used cells of an Excel file.
/// </summary>
public interface IExcelCellValueReader
{
    /// <summary>Returns the text of every used cell of every worksheet of the file.</summary>
    IEnumerable<string> ReadingCells(string filePath);
}
