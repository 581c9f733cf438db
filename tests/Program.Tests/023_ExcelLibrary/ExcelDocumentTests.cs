/*
 * Exercises the fluent ExcelDocument facade. Cells are written through Write.ToCell, either by A1
 * reference or by column and row numbers. They are read back through Read.FromCell by reference,
 * by coordinates, or by header text plus a row offset, and the sheet is inspected through
 * Metadata. A worksheet must be added or selected before cells are touched, and the last test
 * shows that without one, writes vanish and reads fail. A shared helper builds a sheet whose
 * header row skips column C, so header lookups and column removal are checked across that gap.
 */
using Dial.ExcelLibrary.Facializing;
using Xunit;

namespace Program.Tests.ExcelLibrary;

public class ExcelDocumentTests
{
    [Fact]
    public void WriteStagesStoreTypedValuesThatReadStagesReturnAfterReopening()
    {
        byte[] file;
        using (var document = new ExcelDocument())
        {
            document.AddWorksheet("Luminaires");
            document.Write.ToCell("A1").TheValue("Name");
            document.Write.ToCell("B1").TheValue("Flux");
            // ToCell(column, row) takes the column first, so (1, 2) is A2 and (2, 2) is B2, which
            // matches the later read of A2 as Downlight.
            document.Write.ToCell(1, 2).TheValue("Downlight");
            document.Write.ToCell(2, 2).TheValue(1200.5);
            document.Write.ToCell("C2").TheValue(new DateTime(2026, 1, 2));
            document.Write.ToCell("D2").TheValue(true);
            // The byte array is taken inside the using block, before the document is disposed, and
            // it is the only thing carried over to the reopened document.
            file = document.SaveAsByteArray();
        }

        using var reopened = new ExcelDocument();
        reopened.OpenDocument(file);
        // A reopened document needs a worksheet selected by name before reading, because a
        // document without a current worksheet returns nothing.
        reopened.SelectWorksheetForProcessing("Luminaires");

        Assert.Equal(new[] { "Luminaires" }, reopened.Metadata.GetWorksheetNames());
        Assert.Equal(new[] { 1, 2 }, reopened.Metadata.GetUsedRowIndices());
        Assert.Equal(new[] { 1, 2, 3, 4 }, reopened.Metadata.GetUsedColumnIndices());
        Assert.Equal("Downlight", reopened.Read.FromCell("A2").TheValue());
        // By header: the row counts from the header row.
        Assert.Equal("1200.5", reopened.Read.FromCell("Flux", 1).TheValue());
        // Every value comes back as a string: the double as 1200.5, the date in a form
        // DateTime.Parse accepts, and the boolean as TRUE.
        Assert.True(reopened.Read.FromCell(3, 2).TryReading(out var date));
        Assert.Equal(new DateTime(2026, 1, 2), DateTime.Parse(date));
        Assert.Equal("TRUE", reopened.Read.FromCell("D2").TheValue());
    }

    [Fact]
    public void ReadsByHeaderFindHeadersAfterAGapAndRepeatOnTheSameCell()
    {
        using var document = NewSheetWithAGapInTheHeaderRow();

        // Flux sits in B1 and Power in D1 while C1 is empty, and offset 1 is the first row under
        // the header, row 2; the same reader is used twice to show repeated reads of one cell
        // agree.
        var flux = document.Read.FromCell("Flux", 1);
        Assert.True(flux.TryReading(out var value));
        Assert.Equal("1200", value);
        Assert.Equal("1200", flux.TheValue());
        Assert.Equal("15", document.Read.FromCell("Power", 1).TheValue());
    }

    [Fact]
    public void RemoveColumnByHeaderLeavesTheColumnUnderAGapAlone()
    {
        using var document = NewSheetWithAGapInTheHeaderRow();

        // Column C has data in row 2 but no header, so no column matches Colour and row 2 keeps
        // all four values.
        document.RemoveColumn("Colour");
        Assert.Equal(new[] { "Downlight", "1200", "recessed", "15" }, Row(document, 2));

        // Removing the Power column leaves D2 reading as an empty string, while columns A to C
        // keep their values.
        document.RemoveColumn("Power");
        Assert.Equal(new[] { "Downlight", "1200", "recessed", "" }, Row(document, 2));
    }

    private static ExcelDocument NewSheetWithAGapInTheHeaderRow()
    {
        var document = new ExcelDocument();
        document.AddWorksheet("Luminaires");
        document.Write.ToCell("A1").TheValue("Name");
        document.Write.ToCell("B1").TheValue("Flux");
        document.Write.ToCell("D1").TheValue("Power");
        document.Write.ToCell("A2").TheValue("Downlight");
        document.Write.ToCell("B2").TheValue(1200);
        document.Write.ToCell("C2").TheValue("recessed");
        document.Write.ToCell("D2").TheValue(15);
        return document;
    }

    /// <summary>
    /// Reads columns 1 to 4 of one row as strings, so an empty cell shows up as an empty string in
    /// the array.
    /// </summary>
    private static string[] Row(ExcelDocument document, int row) =>
        Enumerable.Range(1, 4).Select(column => document.Read.FromCell(column, row).TheValue()).ToArray();

    [Fact]
    public void WithoutCurrentWorksheetWritesAreDroppedAndReadsFail()
    {
        using var document = new ExcelDocument();

        // No worksheet has been added or selected, so this write has no sheet to land in.
        document.Write.ToCell("A1").TheValue("lost");

        // A failed read still sets the out value to an empty string, not null.
        Assert.False(document.Read.FromCell("A1").TryReading(out var value));
        Assert.Equal(string.Empty, value);
    }
}
