using Microsoft.Extensions.Logging;

namespace Dial.Datahub.Telemetry.Abstractions;

/// <summary>
/// Central configuration for the shared telemetry module.
/// </summary>
public sealed class DatahubTelemetryConfiguration
{
    /// <summary>
    /// Name of the configuration section that holds these settings.
    /// </summary>
    public const string SectionName = "Datahub";

    /// <summary>
    /// Cache for OfflineStorageDirectory, created on first read and then kept, so later changes to
    /// OfflineStorageDirectoryPath do not reach it.
    /// </summary>
    private DirectoryInfo? _offlineDirectory;

    /// <summary>
    /// Base OpenTelemetry host URI.
    /// </summary>
    public Uri? OtelHost { get; set; }

    /// <summary>
    /// Resolved OTLP endpoint.
    /// </summary>
    public Uri OtlpEndpoint => OtelHost is null
        ? new Uri("http://localhost:4317")
        : new Uri(OtelHost.OriginalString + "/reciever/grpc");

    /// <summary>
    /// OTel Collector health check endpoint.
    /// </summary>
    public Uri OtelCollectorHealthCheckEndpoint => OtelHost is null
        ? new Uri("http://localhost:13133/")
        : new Uri(OtelHost.OriginalString + "/health");

    public bool UseFilePersistence { get; set; } = false;

    /// <summary>
    /// Directory used for offline telemetry persistence.
    /// </summary>
    public string OfflineStorageDirectoryPath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Lumenrise",
        "Logs");

    /// <summary>
    /// Directory object derived from <see cref="OfflineStorageDirectoryPath"/>.
    /// </summary>
    public DirectoryInfo OfflineStorageDirectory =>
        _offlineDirectory ??= new DirectoryInfo(OfflineStorageDirectoryPath);

    /// <summary>
    /// Deployment environment, for example Development, Staging or Production.
    /// </summary>
    public Enums.DeploymentEnvironment DeploymentEnvironment { get; set; } = Enums.DeploymentEnvironment.Development;

    /// <summary>
    /// Type of application.
    /// </summary>
    public Enums.ApplicationType ApplicationType { get; set; }

    /// <summary>
    /// Developer / owner name.
    /// </summary>
    public string Developer { get; set; } = default!;

    /// <summary>
    /// Log filter for all Datahub sources.
    /// </summary>
    public LogLevel DatahubLogLevel { get; set; } = LogLevel.Information;

    /// <summary>
    /// Specific source log filters.
    /// </summary>
    public Dictionary<string, LogLevel> SpecificLogLevels { get; set; } = [];

    /// <summary>
    /// Application identifier.
    /// </summary>
    public Enums.Application Application { get; set; } = Enums.Application.None;

    /// <summary>
    /// Built from the enum member name, for example Fastcalc gives "FastcalcActivitySource" and an
    /// unset Application gives "NoneActivitySource".
    /// </summary>
    public string ActivitySourceName => Application + "ActivitySource";

    /// <summary>
    /// Same rule as ActivitySourceName, for example Fastcalc gives "FastcalcMeter".
    /// </summary>
    public string MeterName => Application + "Meter";

    public string OtlpAuthToken { get; set; } = string.Empty;

    /// <summary>
    /// A new GUID for each configuration instance unless set, so two instances in one process get
    /// different ids.
    /// </summary>
    public string ServiceInstanceId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Also a fresh GUID per instance unless overwritten.
    /// </summary>
    public string SessionId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// GetExecutingAssembly returns this abstractions assembly, so this is its version, not the
    /// host application's.
    /// </summary>
    public string Version { get; set; } = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
}
