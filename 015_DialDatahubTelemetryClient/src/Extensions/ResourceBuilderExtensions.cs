using Dial.Datahub.Telemetry.Abstractions;
using Microsoft.Extensions.Logging;
using OpenTelemetry.Resources;

namespace Dial.Datahub.Telemetry.Client.Extensions
{
    public static class ResourceBuilderExtensions
    {
        /// <summary>
        /// Describes the running application from the configuration: the application is the
        /// service name, with its version and instance id, and the environment, application type,
        /// session and developer are added as attributes.
        /// </summary>
        public static ResourceBuilder Configure(this ResourceBuilder resourceBuilder, DatahubTelemetryConfiguration configuration, ILogger logger)
        {
            logger.BootstrapDebugLog($"Configure resource for {configuration.Application}");

            return resourceBuilder
                .AddService(
                    serviceName: configuration.Application.ToString(),
                    serviceVersion: configuration.Version,
                    serviceInstanceId: configuration.ServiceInstanceId)
                .AddAttributes(new Dictionary<string, object>
                {
                    ["deployment.environment"] = configuration.DeploymentEnvironment.ToString(),
                    ["application.type"] = configuration.ApplicationType.ToString(),
                    ["session.id"] = configuration.SessionId,
                    ["developer"] = configuration.Developer ?? string.Empty
                });
        }
    }
}
