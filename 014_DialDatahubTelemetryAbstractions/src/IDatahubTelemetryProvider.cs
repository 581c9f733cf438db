using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;

namespace Dial.Datahub.Telemetry.Abstractions;

/// <summary>
///     Defines a contract for the DATAHUB telemetry provider which is used to track events,
///     logs and meters.
/// </summary>
public interface IDatahubTelemetryProvider : IDisposable
{
    /// <summary>
    ///     The tracker. Default value: <see langword="null" />.
    /// </summary>
    public ITracker? Tracker { get; set; }

    /// <summary>
    ///     The <see cref="ILoggerFactory" /> for the provider.
    /// </summary>
    public ILoggerFactory DatahubLoggerFactory { get; }

    /// <summary>
    ///     The instrumentation source for the provider.
    /// </summary>
    public InstrumentationSource InstrumentationSource { get; }

    /// <summary>
    ///     <see cref="CommonApplicationMeters" />
    /// </summary>
    public CommonApplicationMeters CommonApplicationMeters { get; }

    /// <summary>
    ///     Creates a new <see cref="ILogger" /> instance.
    /// </summary>
    /// <param name="categoryName">Log category name.</param>
    /// <returns>
    ///     <see cref="Microsoft.Extensions.Logging.Logger" />
    /// </returns>
    public ILogger CreateLogger(string categoryName);

    /// <summary>
    ///     Creates a new <see cref="ILogger" /> instance using the full name of the given type.
    /// </summary>
    /// <typeparam name="TCategory">
    ///     The type whose name is used for the logger category name.
    /// </typeparam>
    /// <returns>
    ///     <see cref="Microsoft.Extensions.Logging.Logger{T}" />
    /// </returns>
    public ILogger<TCategory> CreateLogger<TCategory>();

    /// <summary>
    ///     Returns the status of the OpenTelemetry collector's health check.
    /// </summary>
    /// <returns>
    ///     <see cref="HealthStatus" />
    /// </returns>
    public Task<HealthStatus> GetOtelCollectorHealthStatus();
}
