// Examples of the libraries that no program here starts: one verb per library.
using Dial.ExcelLibrary.Facializing;

switch (args.Length > 0 ? args[0] : string.Empty)
{
    case "excel" when args.Length == 2:
        Excel(args[1]);
        return 0;
    default:
        Console.Error.WriteLine("usage: Examples excel <file.xlsx>");
        return 1;
}

// Opens the workbook (or creates it with a header row), appends one row of typed values through the
// Write stages, reads every row back through the Read stages and Metadata, and saves.
static void Excel(string path)
{
    using var document = new ExcelDocument();
    var exists = File.Exists(path);
    if (exists)
    {
        document.OpenDocument(path);
        document.SelectWorksheetForProcessing(document.Metadata.GetWorksheetNames().First());
    }
    else
    {
        document.AddWorksheet("Luminaires");
        document.Write.ToCell("A1").TheValue("Name");
        document.Write.ToCell("B1").TheValue("Flux");
        document.Write.ToCell("C1").TheValue("Checked");
        document.Write.ToCell("D1").TheValue("Dimmable");
    }

    var row = document.Metadata.GetUsedRowIndices()!.Max() + 1;
    document.Write.ToCell(1, row).TheValue($"Luminaire {row - 1}");
    document.Write.ToCell(2, row).TheValue(1200.5 * (row - 1));
    document.Write.ToCell(3, row).TheValue(new DateTime(2026, 1, row));
    document.Write.ToCell(4, row).TheValue(row % 2 == 0);

    var columns = document.Metadata.GetUsedColumnIndices()!.ToList();
    var rows = document.Metadata.GetUsedRowIndices()!.ToList();
    Console.WriteLine($"worksheets: {string.Join(", ", document.Metadata.GetWorksheetNames())}; " +
                      $"current: {document.Metadata.GetCurrentWorksheet()}; used rows: {string.Join(",", rows)}; " +
                      $"used columns: {string.Join(",", columns)}");
    var headers = columns.Select(c => document.Read.FromCell(c, 1).TheValue()).ToList();
    Console.WriteLine(string.Join(" | ", headers));
    foreach (var r in rows.Skip(1))
    {
        // Read by header: the row counts from the header row.
        Console.WriteLine(string.Join(" | ", headers.Select(h => document.Read.FromCell(h, r - 1).TheValue())));
    }

    if (exists)
    {
        document.Save();
    }
    else
    {
        document.SaveAs(path);
    }

    Console.WriteLine($"{(exists ? "saved" : "created")} {path}");
}
