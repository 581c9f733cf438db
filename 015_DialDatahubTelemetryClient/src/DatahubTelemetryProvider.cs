using Dial.Datahub.Telemetry.Abstractions;
using Dial.Datahub.Telemetry.Abstractions.Interfaces;
using Dial.Datahub.Telemetry.Client.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using OpenTelemetry;
using OpenTelemetry.Logs;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;

namespace Dial.Datahub.Telemetry.Client
{
    /// <summary>
    /// Sets up logging, tracing and metrics to the configuration's OTLP endpoint and activates the
    /// tracker with the collector health check and the logger factory.
    /// </summary>
    public sealed class DatahubTelemetryProvider : IDatahubTelemetryProvider
    {
        private readonly OtelCollectorHealthCheck _otelCollectorHealthCheck;
        private readonly TracerProvider _tracerProvider;
        private readonly MeterProvider _meterProvider;

        /// <summary>
        /// The three configure actions may be null; when set they receive the logging, tracer and
        /// meter builders after the Datahub setup and before the providers are built.
        /// </summary>
        public DatahubTelemetryProvider(
            DatahubTelemetryConfiguration configuration,
            ICustomAttributesProvider customAttributesProvider,
            Action<ILoggingBuilder>? configureLogging,
            Action<TracerProviderBuilder>? configureTracing,
            Action<MeterProviderBuilder>? configureMetrics,
            ITracker tracker)
        {
            // Custom attributes are read once here, so attributes set later do not reach the
            // resource.
            var resourceBuilder = ResourceBuilder.CreateDefault()
                .Configure(configuration, NullLogger.Instance)
                .AddAttributes(customAttributesProvider.Attributes);

            // DatahubLogLevel is the minimum for every category; SpecificLogLevels set their own
            // minimum for the categories that start with their key.
            DatahubLoggerFactory = LoggerFactory.Create(builder =>
            {
                builder.SetMinimumLevel(configuration.DatahubLogLevel);

                foreach (var specificLogLevel in configuration.SpecificLogLevels)
                {
                    builder.AddFilter(specificLogLevel.Key, specificLogLevel.Value);
                }

                builder.AddOpenTelemetry(options =>
                {
                    options.SetResourceBuilder(resourceBuilder);
                    options.IncludeFormattedMessage = true;
                    options.AddOtlpExporter(exporterOptions => exporterOptions.Configure(configuration));
                });

                configureLogging?.Invoke(builder);
            });

            var tracerProviderBuilder = Sdk.CreateTracerProviderBuilder()
                .SetResourceBuilder(resourceBuilder)
                .AddSource(configuration.ActivitySourceName)
                .AddOtlpExporter(exporterOptions => exporterOptions.Configure(configuration));
            configureTracing?.Invoke(tracerProviderBuilder);
            _tracerProvider = tracerProviderBuilder.Build();

            var meterProviderBuilder = Sdk.CreateMeterProviderBuilder()
                .SetResourceBuilder(resourceBuilder)
                .AddMeter(configuration.MeterName)
                .AddOtlpExporter(exporterOptions => exporterOptions.Configure(configuration));
            configureMetrics?.Invoke(meterProviderBuilder);
            _meterProvider = meterProviderBuilder.Build();

            InstrumentationSource = new InstrumentationSource(configuration.ActivitySourceName, configuration.MeterName, configuration.Version);
            CommonApplicationMeters = new CommonApplicationMeters(InstrumentationSource);

            _otelCollectorHealthCheck = new OtelCollectorHealthCheck(configuration);

            Tracker = tracker;
            Tracker.ActivateTracker(_otelCollectorHealthCheck, DatahubLoggerFactory, configuration);
        }

        public ITracker Tracker { get; }

        public ILoggerFactory DatahubLoggerFactory { get; }

        public InstrumentationSource InstrumentationSource { get; }

        public CommonApplicationMeters CommonApplicationMeters { get; }

        public ILogger CreateLogger(string categoryName)
        {
            return DatahubLoggerFactory.CreateLogger(categoryName);
        }

        public ILogger<TCategory> CreateLogger<TCategory>()
        {
            return DatahubLoggerFactory.CreateLogger<TCategory>();
        }

        public async Task<HealthStatus> GetOtelCollectorHealthStatus()
        {
            var result = await _otelCollectorHealthCheck
                .CheckHealthAsync(new HealthCheckContext())
                .ConfigureAwait(false);

            return result.Status;
        }

        /// <summary>
        /// Disposing the providers and the logger factory flushes what they still hold.
        /// </summary>
        public void Dispose()
        {
            Tracker.Dispose();
            InstrumentationSource.Dispose();
            _tracerProvider.Dispose();
            _meterProvider.Dispose();
            DatahubLoggerFactory.Dispose();
            _otelCollectorHealthCheck.Dispose();
        }
    }
}
