namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// Selects the cell to configure.
/// </summary>
public interface IConfigureCellStage
{
    /// <summary>Targets a cell by its one-based column and row.</summary>
    IConfigureValueStage TheCell(int columnIndex, int rowIndex);

    /// <summary>Targets a cell by its address, such as "A1".</summary>
    IConfigureValueStage TheCell(string excelAddress);
}
