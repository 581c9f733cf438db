namespace Dial.ExcelLibrary.Facializing.Abstractions;

/// <summary>
/// An Excel document with fluent stages for reading, writing and configuring cells, its metadata and
/// the operations that load, change and save the workbook.
/// </summary>
public interface IExcelDocument
{
    /// <summary>Gets the stage that reads cell values.</summary>
    IGetCellStage Read { get; }

    /// <summary>Gets the stage that configures cell styles.</summary>
    IConfigureCellStage Configure { get; }

    /// <summary>Gets the stage that writes cell values.</summary>
    ISetCellStage Write { get; }

    /// <summary>Gets the workbook's metadata.</summary>
    IMetadata Metadata { get; }

    /// <summary>Loads the workbook from a file.</summary>
    void OpenDocument(string filepath);

    /// <summary>Loads the workbook from a stream.</summary>
    void OpenDocument(MemoryStream memoryStream);

    /// <summary>Loads the workbook from the bytes of a file.</summary>
    void OpenDocument(byte[] file);

    /// <summary>Adds a worksheet; it becomes current when none is.</summary>
    void AddWorksheet(string worksheetName);

    /// <summary>Makes the named worksheet the current one.</summary>
    void SelectWorksheetForProcessing(string worksheetName);

    /// <summary>Sets the one-based row that holds the column headers.</summary>
    void SelectHeaderRowIndexForReadCellByHeader(int headerRowIndex);

    /// <summary>Deletes a column of the current worksheet by its one-based index.</summary>
    void RemoveColumn(int columnIndex);

    /// <summary>Deletes the column of the current worksheet with the given header.</summary>
    void RemoveColumn(string headerName);

    /// <summary>Saves the workbook to a file.</summary>
    void SaveAs(string filepath);

    /// <summary>Saves the workbook to where it was loaded from.</summary>
    void Save();

    /// <summary>Returns the workbook as the bytes of a file.</summary>
    byte[] SaveAsByteArray();
}
