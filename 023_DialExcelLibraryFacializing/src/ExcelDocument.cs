using ClosedXML.Excel;
using Dial.ExcelLibrary.Facializing.Abstractions;
using Dial.ExcelLibrary.Modeling;

namespace Dial.ExcelLibrary.Facializing;

/// <summary>
/// Represents an Excel document that supports reading, writing, configuring, and managing worksheets within the Excel
/// library.
/// </summary>
/// <remarks>The ExcelDocument class provides a fluent interface for working with Excel files, enabling
/// operations such as loading documents from files or memory streams, reading and writing cell values, managing
/// worksheets, and saving changes. Instances of this class are disposable and should be disposed after use to release
/// underlying resources. Thread safety is not guaranteed; use appropriate synchronization if instances are accessed
/// concurrently.</remarks>
public class ExcelDocument : IExcelDocument, ICloneable, IDisposable
{
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of the ExcelDocument class.
    /// </summary>
    public ExcelDocument()
    {
        // A parameterless document still gets a model, so the stage properties are set right after
        // construction.
        InitializeExcelDocument(new ExcelLibraryModel());
    }

    internal ExcelLibraryModel ExcelLibraryModel { get; private set; }

    /// <inheritdoc cref="IExcelDocument"/>
    public IGetCellStage Read { get; private set; }

    /// <inheritdoc cref="IExcelDocument"/>
    public IConfigureCellStage Configure { get; private set; }

    /// <inheritdoc cref="IExcelDocument"/>
    public ISetCellStage Write { get; private set; }

    /// <inheritdoc cref="IExcelDocument"/>
    public IMetadata Metadata { get; private set; }

    /// <inheritdoc cref="IExcelDocument"/>
    public void OpenDocument(string filepath)
    {
        // Opening replaces the model and rebuilds all four stages. Stage objects taken from the
        // properties earlier keep pointing at the previous model, which is not disposed here.
        InitializeExcelDocument(new ExcelLibraryModel(filepath));
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void OpenDocument(MemoryStream memoryStream)
    {
        InitializeExcelDocument(new ExcelLibraryModel(memoryStream));
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void OpenDocument(byte[] file)
    {
        InitializeExcelDocument(new ExcelLibraryModel(file));
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void AddWorksheet(string worksheetName)
    {
        var worksheet = ExcelLibraryModel.SpreadsheetDocument.Worksheets.Add(worksheetName);
        // Only a sheet added while none is current becomes current; later additions leave the
        // selection as it is.
        if (ExcelLibraryModel.CurrentWorksheet is null)
        {
            ExcelLibraryModel.SetCurrentWorksheet(worksheet.Name);
        }
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void SelectWorksheetForProcessing(string worksheetName)
    {
        ExcelLibraryModel.SetCurrentWorksheet(worksheetName);
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void SelectHeaderRowIndexForReadCellByHeader(int headerRowIndex)
    {
        ExcelLibraryModel.SetHeaderRowIndex(headerRowIndex);
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void RemoveColumn(int columnIndex)
    {
        // Does nothing when no worksheet is current. Columns to the right move one place left
        // after the delete.
        ExcelLibraryModel.CurrentWorksheet?.Column(columnIndex).Delete();
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void RemoveColumn(string headerName)
    {
        // Columns are one-based, so the header scan starts at 1.
        var i = 1;
        var usedRange = ExcelLibraryModel.CurrentWorksheet?.Row(ExcelLibraryModel.HeaderRowIndex).RowUsed();
        if (usedRange is null || ExcelLibraryModel.CurrentWorksheet is null)
        {
            return;
        }

        // The scan covers the whole used part of the header row, gaps included, and nothing is
        // removed when no header matches.
        var lastColumn = usedRange.LastCell().Address.ColumnNumber;
        while (i <= lastColumn)
        {
            if (ExcelLibraryModel.CurrentWorksheet.Cell(ExcelLibraryModel.HeaderRowIndex, i).Value.Equals(headerName))
            {
                break;
            }

            i++;
        }

        if (i <= lastColumn)
        {
            RemoveColumn(i);
        }
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void SaveAs(string filepath)
    {
        ExcelLibraryModel.SpreadsheetDocument.SaveAs(filepath);
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public void Save()
    {
        ExcelLibraryModel.SpreadsheetDocument.Save();
    }

    /// <inheritdoc cref="IExcelDocument"/>
    public byte[] SaveAsByteArray()
    {
        // ToArray copies the bytes out before the stream is disposed on return.
        using var ms = new MemoryStream();
        ExcelLibraryModel.SpreadsheetDocument.SaveAs(ms);
        return ms.ToArray();
    }

    /// <inheritdoc cref="ICloneable"/>
    public object Clone()
    {
        // The clone shares this model instead of copying it. Writes through either document reach
        // the same workbook, and disposing either one disposes the shared model.
        var siblingExcelDocument = new ExcelDocument();
        siblingExcelDocument.InitializeExcelDocument(ExcelLibraryModel);
        return siblingExcelDocument;
    }

    /// <summary>
    /// Initializes the ExcelDocument with the specified Excel library model and configures access to reading,
    /// writing, and metadata operations.
    /// </summary>
    /// <param name="excelLibraryModel">The Excel library model that backs this document. Cannot be null.</param>
    public void InitializeExcelDocument(ExcelLibraryModel excelLibraryModel)
    {
        // All four stages are rebuilt together so that they always share one model.
        ExcelLibraryModel = excelLibraryModel;
        Read = new GetStages(ExcelLibraryModel);
        Write = new SetStages(ExcelLibraryModel);
        Configure = new ConfigureStages(ExcelLibraryModel);
        Metadata = new Metadata(excelLibraryModel);
    }

    /// <inheritdoc cref="IDisposable"/>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Provides implementation of Dispose pattern for derived classes that require more complex disposal logic or
    /// unmanaged resource cleanup at finalization.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources. This
    /// parameter is typically set to false when called from a finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        // From the finalizer the model is left alone, because managed objects may already have
        // been finalized at that point.
        if (disposing)
        {
            ExcelLibraryModel?.Dispose();
        }

        _disposed = true;
    }

    /// <summary>
    /// The finalizer only marks the instance disposed; the model is released only through
    /// Dispose().
    /// </summary>
    ~ExcelDocument()
    {
        Dispose(false);
    }
}
