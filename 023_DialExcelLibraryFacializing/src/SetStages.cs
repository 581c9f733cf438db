using Dial.ExcelLibrary.Facializing.Abstractions;
using Dial.ExcelLibrary.Modeling;

namespace Dial.ExcelLibrary.Facializing;

/// <summary>
/// Provides methods for setting values in an Excel worksheet cell using either numeric indices or a spreadsheet cell
/// reference.
/// </summary>
internal class SetStages : ISetCellStage, ISetValueStage
{
    /// <summary>
    /// One instance serves every Write call, so the target set by ToCell persists until the next
    /// ToCell.
    /// </summary>
    private readonly ExcelLibraryModel _excelLibraryModel;
    private int _columnIndex;
    private string? _excelAddress;
    private int _rowIndex;

    /// <summary>
    /// Initializes a new instance of the SetStages class using the specified Excel library model.
    /// </summary>
    /// <param name="excelLibraryModel">The Excel library model to be used for all Excel operations. Cannot be null.</param>
    public SetStages(ExcelLibraryModel excelLibraryModel)
    {
        _excelLibraryModel = excelLibraryModel;
    }

    /// <inheritdoc cref="ISetCellStage.ToCell(int, int)"/>
    public ISetValueStage ToCell(int columnIndex, int rowIndex)
    {
        _columnIndex = columnIndex;
        _rowIndex = rowIndex;
        // Clearing the address is required because a non-empty address wins over the indices in
        // TheValue.
        _excelAddress = null;
        return this;
    }

    /// <inheritdoc cref="ISetCellStage.ToCell(string)"/>
    public ISetValueStage ToCell(string excelAddress)
    {
        // The indices are kept; a null or empty address falls back to the last indices set.
        _excelAddress = excelAddress;
        return this;
    }

    /// <inheritdoc cref="ISetValueStage.TheValue(string)"/>
    public void TheValue(string value)
    {
        // With no current worksheet, the write is dropped without any error.
        if (_excelLibraryModel.CurrentWorksheet is null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(_excelAddress))
        {
            _excelLibraryModel.CurrentWorksheet.Cell(_excelAddress).Value = value;
        }
        else
        {
            // ClosedXML takes (row, column), the reverse of ToCell(column, row).
            _excelLibraryModel.CurrentWorksheet.Cell(_rowIndex, _columnIndex).Value = value;
        }
    }

    /// <inheritdoc cref="ISetValueStage.TheValue(double)"/>
    public void TheValue(double value)
    {
        if (_excelLibraryModel.CurrentWorksheet is null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(_excelAddress))
        {
            // The value is stored as a number cell rather than as text.
            _excelLibraryModel.CurrentWorksheet.Cell(_excelAddress).Value = value;
        }
        else
        {
            _excelLibraryModel.CurrentWorksheet.Cell(_rowIndex, _columnIndex).Value = value;
        }
    }

    /// <inheritdoc cref="ISetValueStage.TheValue(DateTime)"/>
    public void TheValue(DateTime value)
    {
        if (_excelLibraryModel.CurrentWorksheet is null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(_excelAddress))
        {
            // The value is stored as a date cell rather than as text.
            _excelLibraryModel.CurrentWorksheet.Cell(_excelAddress).Value = value;
        }
        else
        {
            _excelLibraryModel.CurrentWorksheet.Cell(_rowIndex, _columnIndex).Value = value;
        }
    }

    /// <inheritdoc cref="ISetValueStage.TheValue(bool)"/>
    public void TheValue(bool value)
    {
        if (_excelLibraryModel.CurrentWorksheet is null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(_excelAddress))
        {
            // The value is stored as a boolean cell rather than as text.
            _excelLibraryModel.CurrentWorksheet.Cell(_excelAddress).Value = value;
        }
        else
        {
            _excelLibraryModel.CurrentWorksheet.Cell(_rowIndex, _columnIndex).Value = value;
        }
    }
}
