using System.Runtime.CompilerServices;

// ITracker.ActivateTracker is internal: the client calls it and the tracking assembly implements it.
[assembly: InternalsVisibleTo("Dial.Datahub.Telemetry.Client")]
[assembly: InternalsVisibleTo("Dial.Datahub.Telemetry.Tracking")]
