using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Dial.Datahub.Telemetry.Abstractions;

/// <summary>
///     Defines a contract for the DATAHUB telemetry provider which is used to track events,
///     logs and meters.
/// </summary>
public interface ITracker : IDisposable
{
    /// <summary>
    ///     The service instance identifier.
    /// </summary>
    public string? ServiceInstanceId { get; set; }

    /// <summary>
    ///     The session identifier.
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    ///     The starting time for tracking.
    /// </summary>
    public DateTime? StartedAt { get; set; }

    /// <summary>
    ///     The finished time for tracking, once the Logger/tracker is disposed.
    /// </summary>
    public DateTime? FinishedAt { get; set; }

    /// <summary>
    ///     Checks if the OpenTelemetry collector is working.
    /// </summary>
    /// <returns>
    ///     <see cref="HealthStatus" />
    /// </returns>
    public Task<HealthStatus> CheckOtelCollectorHealthAsync();

    /// <summary>
    ///     Creates anonymous event/log or meter.
    /// </summary>
    /// <returns>
    ///     <see langword="true" /> or <see langword="false" />
    /// </returns>
    public bool TryTrack();

    /// <summary>
    ///     Sends the anonymized event/log or meter to a OTLP endpoint.
    /// </summary>
    /// <returns>
    ///     <see langword="true" /> or <see langword="false" />
    /// </returns>
    public Task<bool> TrySend();
}
