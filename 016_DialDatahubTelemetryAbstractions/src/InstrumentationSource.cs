/*
 * Creates one ActivitySource and one Meter that share a version string, and owns both until they
 * are disposed together.
 */
using System.Diagnostics;
using System.Diagnostics.Metrics;

namespace Dial.Datahub.Telemetry.Abstractions;

/// <summary>
/// Holds disposable instrumentation sources.
/// </summary>
public sealed class InstrumentationSource : IDisposable
{
    /// <summary>
    /// Listeners pick sources and meters by name, so these names must match what they are set up to
    /// collect.
    /// </summary>
    public InstrumentationSource(string activitySourceName, string meterName, string version)
    {
        ActivitySource = new ActivitySource(activitySourceName, version);
        Meter = new Meter(meterName, version);
    }

    public ActivitySource ActivitySource { get; }
    public Meter Meter { get; }

    /// <summary>
    /// Disposes both objects that this instance created.
    /// </summary>
    public void Dispose()
    {
        ActivitySource.Dispose();
        Meter.Dispose();
    }
}
