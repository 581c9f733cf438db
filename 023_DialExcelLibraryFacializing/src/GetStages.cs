using ClosedXML.Excel;
using Dial.ExcelLibrary.Facializing.Abstractions;
using Dial.ExcelLibrary.Modeling;

namespace Dial.ExcelLibrary.Facializing;

/// <summary>
/// Provides a fluent interface for retrieving values from cells in an Excel worksheet based on column index, row index,
/// or column header name.
/// </summary>
/// <remarks>The GetStages class enables targeted retrieval of cell values from an active Excel worksheet using
/// various addressing methods, including direct column and row indices, header names, or Excel cell addresses such as
/// "A1". Instances of this class are typically created and configured by the Excel document, and the resulting value
/// can be accessed using TheValue() or TryReading. This class is not thread-safe; concurrent access should be
/// externally synchronized if instances are shared across threads.</remarks>
internal class GetStages : IGetCellStage, IGetValueStage
{
    /// <summary>
    /// One instance serves every Read call, so the target set by FromCell persists until the next
    /// FromCell.
    /// </summary>
    private readonly ExcelLibraryModel _excelLibraryModel;
    private int _columnIndex;
    private string? _excelAddress;
    private string? _headerName;
    private int _rowIndex;

    /// <summary>
    /// Initializes a new instance of the GetStages class using the specified Excel library model.
    /// </summary>
    /// <param name="excelLibraryModel">The Excel library model to be encapsulated and used for Excel operations. Cannot be null.</param>
    public GetStages(ExcelLibraryModel excelLibraryModel)
    {
        _excelLibraryModel = excelLibraryModel;
    }

    /// <inheritdoc cref="IGetCellStage.FromCell(int, int)"/>
    public IGetValueStage FromCell(int columnIndex, int rowIndex)
    {
        _columnIndex = columnIndex;
        _rowIndex = rowIndex;
        _excelAddress = null;
        _headerName = null;
        return this;
    }

    /// <inheritdoc cref="IGetCellStage.FromCell(string, int)"/>
    public IGetValueStage FromCell(string headerName, int rowIndex)
    {
        // No column is stored here; with a header name set, TryReading recomputes the column from
        // the header row on each read.
        _rowIndex = rowIndex;
        _headerName = headerName;
        _excelAddress = null;
        return this;
    }

    /// <inheritdoc cref="IGetCellStage.FromCell(string)"/>
    public IGetValueStage FromCell(string excelAddress)
    {
        // The other target fields are kept, and a non-empty address takes precedence over them in
        // TryReading.
        _excelAddress = excelAddress;
        return this;
    }

    /// <inheritdoc cref="IGetValueStage.TheValue()"/>
    public string TheValue()
    {
        TryReading(out var cellValue);
        return cellValue;
    }

    /// <inheritdoc cref="IGetValueStage.TryReading"/>
    public bool TryReading(out string cellValue)
    {
        // With no current worksheet, the method returns an empty string and false instead of
        // throwing.
        if (_excelLibraryModel.CurrentWorksheet is null)
        {
            cellValue = string.Empty;
            return false;
        }

        bool isCellValueRead;
        if (!string.IsNullOrEmpty(_excelAddress))
        {
            isCellValueRead = _excelLibraryModel.CurrentWorksheet.Cell(_excelAddress).TryGetValue(out cellValue);
        }
        else
        {
            var rowIndex = _rowIndex;
            if (!string.IsNullOrEmpty(_headerName))
            {
                _columnIndex = 1;
                // With a header, the row index counts from the header row. For example, header row
                // 2 and row index 3 read row 5.
                rowIndex += _excelLibraryModel.HeaderRowIndex;
                var usedRange = _excelLibraryModel.CurrentWorksheet.Row(_excelLibraryModel.HeaderRowIndex).RowUsed();
                // The columns are scanned from 1 to the end of the header row's used range. When
                // no header matches, the read uses the empty column after it.
                var lastColumn = usedRange.LastCell().Address.ColumnNumber;
                while (_columnIndex <= lastColumn)
                {
                    if (_excelLibraryModel.CurrentWorksheet.Cell(_excelLibraryModel.HeaderRowIndex, _columnIndex)
                        .Value.Equals(_headerName))
                    {
                        break;
                    }

                    _columnIndex++;
                }
            }

            // ClosedXML takes (row, column), the reverse of FromCell(column, row).
            isCellValueRead = _excelLibraryModel.CurrentWorksheet.Cell(rowIndex, _columnIndex)
                .TryGetValue(out cellValue);
        }

        return isCellValueRead;
    }
}
