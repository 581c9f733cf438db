/*
 * Creates one ActivitySource and one Meter that share the same version string, and owns both so
 * that disposing this object releases them together.
 */
using System.Diagnostics;
using System.Diagnostics.Metrics;

namespace Dial.Datahub.Telemetry.Abstractions;

public sealed class InstrumentationSource : IDisposable
{
    /// <summary>
    /// Both names and the version are passed to the constructors unchanged.
    /// </summary>
    public InstrumentationSource(string activitySourceName, string meterName, string version)
    {
        ActivitySource = new ActivitySource(activitySourceName, version);
        Meter = new Meter(meterName, version);
    }

    public ActivitySource ActivitySource { get; }
    public Meter Meter { get; }

    public void Dispose()
    {
        ActivitySource.Dispose();
        Meter.Dispose();
    }
}
