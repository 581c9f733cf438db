/*
 * Runs the telemetry provider against a local collector on a free loopback port, with file
 * persistence in a temporary folder that belongs to the test. SetupAsync builds the provider
 * around a SearchTracker, fills in the tracker's identifiers and waits for the background pass
 * that sends earlier records. Tests then track a record, which is stored as a .blob file, and send
 * it. The file must be removed on delivery and kept when nothing listens on the port. A final test
 * checks how loggers filter log levels by category.
 */
using System.Net;
using System.Net.Sockets;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.Datahub.Telemetry.Abstractions.Enums;
using Dial.Datahub.Telemetry.Client;
using Dial.Datahub.Telemetry.Tracking;
using Microsoft.Extensions.Logging;
using OtelCollector;
using Xunit;

namespace Program.Tests.Telemetry;

public sealed class TrackerTests : IDisposable
{
    /// <summary>
    /// A tracking record as an application defines one (001 uses SilverOfflineTrackingModelV1).
    /// </summary>
    public sealed class SearchTracker : Tracker
    {
        public List<string> SearchValues { get; set; }
    }

    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder, which Dispose
    /// deletes recursively.
    /// </summary>
    private readonly string _directory = Directory.CreateTempSubdirectory("telemetry").FullName;

    private string StorageDirectory => Path.Combine(_directory, "Logs");

    private string RecordPath => Path.Combine(_directory, "received.log");

    public void Dispose() => Directory.Delete(_directory, true);

    private static int FreeLoopbackPort()
    {
        // Port 0 lets the operating system pick a free port; the listener is disposed on return,
        // so the port is free again for the collector.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Set up as App.SetupDatahubTelemetry does, with the collector on 127.0.0.1 and file
    /// persistence in the test folder.
    /// </summary>
    private async Task<(DatahubTelemetryProvider Provider, SearchTracker Tracker)> SetupAsync(int port, DatahubTelemetryConfiguration configuration = null)
    {
        // Only this default configuration uses the port; a configuration passed in keeps its own
        // collector address.
        configuration ??= new DatahubTelemetryConfiguration
        {
            Application = Application.OfflineLuminaireCatalog,
            Version = "1.2.3",
            DatahubLogLevel = LogLevel.Information,
            DeploymentEnvironment = DeploymentEnvironment.Production,
            ApplicationType = ApplicationType.Silver,
            OtelHost = new($"http://127.0.0.1:{port}/otel"),
            OtlpAuthToken = "TEST_TOKEN",
            ServiceInstanceId = "dcf-guid",
            UseFilePersistence = true,
            OfflineStorageDirectoryPath = StorageDirectory
        };

        var customAttributes = new CustomAttributesProvider();
        customAttributes.SetAttribute("application.opk", "TestOpk");

        var provider = new DatahubTelemetryProvider(configuration, customAttributes, null, null, null, new SearchTracker());
        // The provider hands back the tracker instance passed to it, so the cast holds.
        var tracker = (SearchTracker)provider.Tracker;
        tracker.StartedAt = DateTime.UtcNow;
        tracker.ServiceInstanceId = configuration.ServiceInstanceId;
        tracker.SessionId = configuration.SessionId;

        // Activation sends records left from earlier runs in the background; the folder is empty,
        // so let that pass end before this run's record is written.
        await Task.Delay(500);

        return (provider, tracker);
    }

    private string[] RecordFiles() => Directory.GetFiles(StorageDirectory, "*.blob");

    [Fact]
    public async Task TrySend_CollectorHealthy_DeliversTrackedRecordAndRemovesFile()
    {
        var port = FreeLoopbackPort();
        // The collector writes every record it receives to RecordPath.
        await using var collector = await Collector.StartAsync(port, RecordPath);
        var (provider, tracker) = await SetupAsync(port);
        using var _ = provider;
        tracker.SearchValues = ["uniqueSearchValue42"];

        Assert.True(tracker.TryTrack());
        // Tracking only persists the record: exactly one .blob file waits in the storage folder.
        Assert.Single(RecordFiles());

        Assert.True(await tracker.TrySend());

        // The tracker's own property reaches the collector serialized as JSON.
        Assert.Contains("\"SearchValues\":[\"uniqueSearchValue42\"]", File.ReadAllText(RecordPath));
        Assert.Empty(RecordFiles());
    }

    [Fact]
    public async Task TrySend_CollectorDown_ReturnsFalseAndKeepsFile()
    {
        // No collector is started on this port, so the send cannot be delivered.
        var (provider, tracker) = await SetupAsync(FreeLoopbackPort());
        using var _ = provider;

        Assert.True(tracker.TryTrack());
        Assert.False(await tracker.TrySend());

        Assert.Single(RecordFiles());
    }

    [Fact]
    public async Task CreateLogger_FiltersByDatahubAndSpecificLogLevels()
    {
        var configuration = new DatahubTelemetryConfiguration
        {
            OtelHost = new($"http://127.0.0.1:{FreeLoopbackPort()}/otel"),
            DatahubLogLevel = LogLevel.Warning,
            SpecificLogLevels = { ["Noisy"] = LogLevel.Error, ["Verbose.Part"] = LogLevel.Debug }
        };
        // The port passed here is ignored, because this configuration names its own collector
        // address.
        var (provider, _) = await SetupAsync(0, configuration);
        using var __ = provider;

        // No specific level matches this category, so the general Warning level applies.
        var logger = provider.CreateLogger("Dial.Anything");
        Assert.False(logger.IsEnabled(LogLevel.Information));
        Assert.True(logger.IsEnabled(LogLevel.Warning));

        // The category starts with "Noisy", so the Error level applies and Warning is off.
        Assert.False(provider.CreateLogger("Noisy.Component").IsEnabled(LogLevel.Warning));
        // The "Verbose.Part" entry lowers the level to Debug for this category, below the general
        // Warning level.
        Assert.True(provider.CreateLogger("Verbose.Part.Inner").IsEnabled(LogLevel.Debug));
    }
}
