// Stand-in for the OpenTelemetry collector: `dotnet run --project stubs/OtelCollector -- <port> <record file>`
// serves http://127.0.0.1:<port> until Ctrl+C; point OtelHost at it (e.g. http://127.0.0.1:4318/otel).
using OtelCollector;

var port = args.Length > 0 ? int.Parse(args[0]) : 4318;
var recordPath = Path.GetFullPath(args.Length > 1 ? args[1] : "otel-collector-received.log");

var app = await Collector.StartAsync(port, recordPath);
Console.WriteLine($"Collector stand-in on http://127.0.0.1:{port}, recording to {recordPath}");
await app.WaitForShutdownAsync();
