using ClosedXML.Excel;

namespace Dial.ExcelLibrary.Modeling;

/// <summary>
/// Holds the workbook that an Excel document works on, the worksheet currently selected for
/// processing and the row that holds the column headers.
/// </summary>
public class ExcelLibraryModel : IDisposable
{
    /// <summary>
    /// Initializes a new instance of the ExcelLibraryModel class with an empty workbook.
    /// </summary>
    public ExcelLibraryModel()
    {
        SpreadsheetDocument = new XLWorkbook();
    }

    /// <summary>
    /// Initializes a new instance of the ExcelLibraryModel class with the workbook read from a file.
    /// </summary>
    /// <param name="filepath">The path of the workbook file.</param>
    public ExcelLibraryModel(string filepath)
    {
        SpreadsheetDocument = new XLWorkbook(filepath);
    }

    /// <summary>
    /// Initializes a new instance of the ExcelLibraryModel class with the workbook read from a stream.
    /// </summary>
    /// <param name="memoryStream">The stream that holds the workbook.</param>
    public ExcelLibraryModel(MemoryStream memoryStream)
    {
        SpreadsheetDocument = new XLWorkbook(memoryStream);
    }

    /// <summary>
    /// Initializes a new instance of the ExcelLibraryModel class with the workbook held in a byte array.
    /// </summary>
    /// <param name="file">The bytes of the workbook file.</param>
    public ExcelLibraryModel(byte[] file)
        : this(new MemoryStream(file))
    {
    }

    /// <summary>
    /// Gets the workbook.
    /// </summary>
    public XLWorkbook SpreadsheetDocument { get; }

    /// <summary>
    /// Gets the worksheet selected for processing, or null while none is selected.
    /// </summary>
    public IXLWorksheet? CurrentWorksheet { get; private set; }

    /// <summary>
    /// Gets the one-based index of the row that holds the column headers.
    /// </summary>
    public int HeaderRowIndex { get; private set; } = 1;

    /// <summary>
    /// Selects the worksheet with the given name for processing.
    /// </summary>
    /// <param name="worksheetName">The name of the worksheet.</param>
    public void SetCurrentWorksheet(string worksheetName)
    {
        CurrentWorksheet = SpreadsheetDocument.Worksheet(worksheetName);
    }

    /// <summary>
    /// Sets the one-based index of the row that holds the column headers.
    /// </summary>
    /// <param name="headerRowIndex">The index of the header row.</param>
    public void SetHeaderRowIndex(int headerRowIndex)
    {
        HeaderRowIndex = headerRowIndex;
    }

    /// <summary>
    /// Returns the names of the worksheets of the workbook in their order.
    /// </summary>
    /// <returns>The worksheet names.</returns>
    public IEnumerable<string> GetWorksheetNames()
    {
        return SpreadsheetDocument.Worksheets.Select(x => x.Name).ToList();
    }

    /// <inheritdoc cref="IDisposable"/>
    public void Dispose()
    {
        SpreadsheetDocument.Dispose();
        GC.SuppressFinalize(this);
    }
}
