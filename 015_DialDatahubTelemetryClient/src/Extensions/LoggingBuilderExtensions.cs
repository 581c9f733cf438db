using Dial.Datahub.Telemetry.Abstractions;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Logs;
using OpenTelemetry.Resources;

namespace Dial.Datahub.Telemetry.Client.Extensions
{
    public static class LoggingBuilderExtensions
    {
        /// <summary>
        /// Logging for tracking records: each record goes to the OTLP endpoint as one log record
        /// whose text is the record. Records are exported at the log call, not batched, so a record
        /// is delivered when the tracker reports it sent.
        /// </summary>
        public static ILoggingBuilder SetupTrackingLogging(this ILoggingBuilder builder, DatahubTelemetryConfiguration configuration, ResourceBuilder resourceBuilder, ILogger logger)
        {
            logger.BootstrapDebugLog($"Setup tracking logging to {configuration.OtlpEndpoint}");

            return builder.AddOpenTelemetry(options =>
            {
                options.SetResourceBuilder(resourceBuilder);
                options.IncludeFormattedMessage = true;
                options.AddOtlpExporter((exporterOptions, processorOptions) =>
                {
                    exporterOptions.Configure(configuration);
                    processorOptions.ExportProcessorType = ExportProcessorType.Simple;
                });
            });
        }
    }
}
