namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// Writes a value to the targeted cell.
/// </summary>
public interface ISetValueStage
{
    /// <summary>Writes text.</summary>
    void TheValue(string value);

    /// <summary>Writes a number.</summary>
    void TheValue(double value);

    /// <summary>Writes a date.</summary>
    void TheValue(DateTime value);

    /// <summary>Writes a boolean.</summary>
    void TheValue(bool value);
}
