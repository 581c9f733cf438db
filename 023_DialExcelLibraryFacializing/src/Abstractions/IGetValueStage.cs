namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// Reads the value of the targeted cell.
/// </summary>
public interface IGetValueStage
{
    /// <summary>Returns the cell's value as text.</summary>
    string TheValue();

    /// <summary>Reads the cell's value as text; returns whether it could be read.</summary>
    bool TryReading(out string cellValue);
}
