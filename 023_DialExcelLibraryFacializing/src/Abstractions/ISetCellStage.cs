namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// Selects the cell to write to.
/// </summary>
public interface ISetCellStage
{
    /// <summary>Targets a cell by its one-based column and row.</summary>
    ISetValueStage ToCell(int columnIndex, int rowIndex);

    /// <summary>Targets a cell by its address, such as "A1".</summary>
    ISetValueStage ToCell(string excelAddress);
}
