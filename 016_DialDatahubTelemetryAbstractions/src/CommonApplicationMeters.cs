/*
 * Creates five application metric instruments once on the meter from the given
 * InstrumentationSource and exposes them as read-only properties, so every caller records into the
 * same instruments.
 */
using System.Diagnostics.Metrics;

namespace Dial.Datahub.Telemetry.Abstractions;

public sealed class CommonApplicationMeters
{
    public CommonApplicationMeters
    (
        InstrumentationSource instrumentationSource
    )
    {
        // An up-down counter lets callers add 1 when an application starts and -1 when it stops,
        // so its total is the number running now.
        Active = instrumentationSource.Meter.CreateUpDownCounter<long>
            (
            "datahub.application.active",
            description: "Number of currently running applications"
            );

        Started = instrumentationSource.Meter.CreateCounter<long>
            (
            "datahub.application.started",
            description: "Number of applications started"
            );

        // The unit is seconds, so durations must be recorded in seconds and not milliseconds.
        ActiveDuration = instrumentationSource.Meter.CreateHistogram<double>
            (
            "datahub.application.active.duration",
            unit: "s",
            description: "Duration of active applications"
            );

        // A counter keeps only a running total, so the actual language has to travel as a tag on
        // each recorded value.
        Language = instrumentationSource.Meter.CreateCounter<long>
            (
            "datahub.application.language",
            description: "Language configured by the user of the application"
            );

        Country = instrumentationSource.Meter.CreateCounter<long>
            (
            "datahub.application.country",
            description: "Country where the application is being used or the request comes from"
            );
    }

    public UpDownCounter<long> Active { get; }

    public Counter<long> Started { get; }

    public Histogram<double> ActiveDuration { get; }

    public Counter<long> Language { get; }

    public Counter<long> Country { get; }
}
