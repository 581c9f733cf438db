/*
 * Declares the contracts for a telemetry provider and its tracker, both disposable. The provider
 * gives out loggers, the shared instrumentation sources, common meters and a collector health
 * query. The tracker holds instance and session identifiers and start and finish timestamps,
 * checks collector health, and reports tracking and sending success as booleans instead of
 * throwing.
 */
using Dial.Datahub.Telemetry.Abstractions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;

namespace Dial.Datahub.Telemetry.Abstractions;

public interface IDatahubTelemetryProvider : IDisposable
{
    ITracker Tracker { get; }
    ILoggerFactory DatahubLoggerFactory { get; }
    ILogger CreateLogger(string categoryName);
    ILogger<TCategory> CreateLogger<TCategory>();
    InstrumentationSource InstrumentationSource { get; }
    CommonApplicationMeters CommonApplicationMeters { get; }
    Task<HealthStatus> GetOtelCollectorHealthStatus();
}

public interface ITracker : IDisposable
{
    /// <summary>
    /// Application instance identifier.
    /// </summary>
    string ServiceInstanceId { get; set; }

    /// <summary>
    /// Session identifier.
    /// </summary>
    string SessionId { get; set; }

    /// <summary>
    /// Application start timestamp.
    /// </summary>
    DateTime? StartedAt { get; set; }

    /// <summary>
    /// Application shutdown timestamp.
    /// </summary>
    DateTime? FinishedAt { get; set; }

    Task<HealthStatus> CheckOtelCollectorHealthAsync();

    /// <summary>
    /// Tracking is synchronous, but sending is awaited, and each returns a success flag.
    /// </summary>
    bool TryTrack();

    Task<bool> TrySend();


    /// <summary>
    /// This member is internal, so only code with internal access to this assembly can give the
    /// tracker its health check, logger factory and configuration.
    /// </summary>
    internal void ActivateTracker(
        IHealthCheck otelCollectorHealthCheck,
        ILoggerFactory loggerFactory,
        DatahubTelemetryConfiguration configuration);
}
