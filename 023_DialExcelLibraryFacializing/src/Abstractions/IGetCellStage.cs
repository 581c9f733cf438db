namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// Selects the cell to read from.
/// </summary>
public interface IGetCellStage
{
    /// <summary>Targets a cell by its one-based column and row.</summary>
    IGetValueStage FromCell(int columnIndex, int rowIndex);

    /// <summary>Targets a cell by its column header and its row counted from the header row.</summary>
    IGetValueStage FromCell(string headerName, int rowIndex);

    /// <summary>Targets a cell by its address, such as "A1".</summary>
    IGetValueStage FromCell(string excelAddress);
}
