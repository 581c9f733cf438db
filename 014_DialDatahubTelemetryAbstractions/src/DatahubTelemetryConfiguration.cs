using System.Reflection;
using Dial.Datahub.Telemetry.Abstractions.Enums;
using Microsoft.Extensions.Logging;

namespace Dial.Datahub.Telemetry.Abstractions;

/// <summary>
///     A helper class for configuration options for DATAHUB.
/// </summary>
public sealed class DatahubTelemetryConfiguration
{
    /// <summary>
    ///     The configuration section name.
    /// </summary>
    public const string SectionName = "Datahub";

    /// <summary>
    ///     The OTEL host. Default value: <see langword="null" />.
    /// </summary>
    public Uri? OtelHost { get; set; }

    /// <summary>
    ///     The OTLP endpoint uri.
    /// </summary>
    public Uri OtlpEndpoint
    {
        // Builds a new Uri on every read from the current OtelHost, so a host set later is picked
        // up.
        get
        {
            if (OtelHost != null)
            {
                return new Uri(OtelHost.OriginalString + "/reciever/grpc");
            }

            // With no host set, this points at a collector on the local machine.
            return new Uri("http://localhost:4317");
        }
    }

    /// <summary>
    ///     The OpenTelemetry collector health check endpoint uri.
    /// </summary>
    public Uri OtelCollectorHealthCheckEndpoint =>
        OtelHost != null
            ? new Uri(OtelHost.OriginalString + "/health")
            : new Uri("http://localhost:13133/");

    /// <summary>
    ///     The directory name path where logs are persisted to disk.
    /// </summary>
    public string OfflineStorageDirectoryPath { get; set; } =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DIAL",
            "Logs");

    /// <summary>
    /// This is created on the first read and then kept, so changing OfflineStorageDirectoryPath
    /// afterwards does not change OfflineStorageDirectory. Creating a DirectoryInfo neither creates
    /// the folder nor checks that it exists.
    /// </summary>
    private DirectoryInfo? _OfflineStorageDirectory;

    /// <summary>
    ///     The directory where logs are persisted to disk.
    /// </summary>
    public DirectoryInfo OfflineStorageDirectory =>
        _OfflineStorageDirectory ??= new DirectoryInfo(OfflineStorageDirectoryPath);

    /// <summary>
    ///     The application type. Default value: <see cref="ApplicationType.None" />.
    /// </summary>
    public ApplicationType ApplicationType { get; set; }

    /// <summary>
    ///     The deployment environment. Default value:
    ///     <see cref="DeploymentEnvironment.Development" />.
    /// </summary>
    public DeploymentEnvironment DeploymentEnvironment { get; set; } = DeploymentEnvironment.Development;

    /// <summary>
    ///     The logging log level for DATAHUB. Default value: <see cref="LogLevel.Information" />.
    /// </summary>
    public LogLevel DatahubLogLevel { get; set; } = LogLevel.Information;

    /// <summary>
    ///     Specific Log levels (for example Serilog, OpenTelemetry ...) can be set to specific
    ///     log levels within <see cref="DatahubLogLevel" />.
    /// </summary>
    public Dictionary<string, LogLevel> SpecificLogLevels { get; set; } = new();

    /// <summary>
    ///     The developer name.
    /// </summary>
    public string? Developer { get; set; }

    /// <summary>
    ///     The application. Default value: <see cref="Application.None" />.
    /// </summary>
    public Application Application { get; set; }

    /// <summary>
    ///     Authentication token for OTLP endpoint. Default value: <see cref="string.Empty" />.
    /// </summary>
    public string OtlpAuthToken { get; set; } = string.Empty;

    /// <summary>
    ///     The service instance identifier. Default value: <see cref="Guid" />.
    /// </summary>
    public string ServiceInstanceId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    ///     The session identifier. Default value: <see cref="Guid" />.
    /// </summary>
    public string SessionId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    ///     The version of DATAHUB which is automatically set internally by assembly information.
    /// </summary>
    public string? Version { get; set; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString();

    /// <summary>
    ///     The activity source name.
    /// </summary>
    public string ActivitySourceName => Application.ToString() + "ActivitySource";

    /// <summary>
    ///     The meter name.
    /// </summary>
    public string MeterName => Application.ToString() + "Meter";
}
