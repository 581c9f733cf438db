using Dial.Datahub.Telemetry.Abstractions;
using OpenTelemetry.Exporter;

namespace Dial.Datahub.Telemetry.Client.Extensions
{
    internal static class OtlpExporterOptionsExtensions
    {
        /// <summary>
        /// Points the exporter at the configuration's OTLP endpoint (gRPC, as its path says) and
        /// adds the auth token as a bearer header when one is set.
        /// </summary>
        public static void Configure(this OtlpExporterOptions options, DatahubTelemetryConfiguration configuration)
        {
            options.Endpoint = configuration.OtlpEndpoint;
            options.Protocol = OtlpExportProtocol.Grpc;

            if (!string.IsNullOrEmpty(configuration.OtlpAuthToken))
            {
                options.Headers = "Authorization=Bearer " + configuration.OtlpAuthToken;
            }
        }
    }
}
