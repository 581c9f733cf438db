// Examples of the libraries that no program here starts: one verb per library.
using Dial.ExcelLibrary.Facializing;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.Datahub.Telemetry.Abstractions.Enums;
using Dial.Datahub.Telemetry.Client;
using Dial.Datahub.Telemetry.Tracking;

switch (args.Length > 0 ? args[0] : string.Empty)
{
    case "excel" when args.Length == 2:
        Excel(args[1]);
        return 0;
    case "telemetry" when args.Length == 3:
        return await Telemetry(new Uri(args[1]), args[2]) ? 0 : 2;
    default:
        Console.Error.WriteLine("usage: Examples excel <file.xlsx>");
        Console.Error.WriteLine("       Examples telemetry <collector host, e.g. http://127.0.0.1:4318/otel> <record folder>");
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

// Sets up the telemetry provider as the catalogue app does (its tracker: a small record here), keeps
// the record in the folder (TryTrack) and sends it to the collector (TrySend); the record file stays
// when the collector does not answer Healthy. Exit code 2 when nothing was sent.
static async Task<bool> Telemetry(Uri otelHost, string recordFolder)
{
    var configuration = new DatahubTelemetryConfiguration
    {
        Application = Application.OfflineLuminaireCatalog,
        DeploymentEnvironment = DeploymentEnvironment.Production,
        ApplicationType = ApplicationType.Silver,
        OtelHost = otelHost,
        OtlpAuthToken = "EXAMPLE_TOKEN",
        UseFilePersistence = true,
        OfflineStorageDirectoryPath = recordFolder
    };
    var customAttributes = new CustomAttributesProvider();
    customAttributes.SetAttribute("application.opk", "ExampleOpk");

    using var provider = new DatahubTelemetryProvider(configuration, customAttributes, null, null, null, new ExampleRecord());
    var tracker = (ExampleRecord)provider.Tracker;
    tracker.StartedAt = DateTime.UtcNow;
    tracker.SessionId = configuration.SessionId;
    tracker.Verb = "telemetry";
    Console.WriteLine($"collector: {await provider.GetOtelCollectorHealthStatus()}");

    Console.WriteLine($"tracked: {tracker.TryTrack()}, record files: {Directory.GetFiles(recordFolder, "*.blob").Length}");
    var sent = await tracker.TrySend();
    Console.WriteLine($"sent: {sent}, record files: {Directory.GetFiles(recordFolder, "*.blob").Length}");
    return sent;
}

sealed class ExampleRecord : Tracker
{
    public string Verb { get; set; }
}
