using Dial.Datahub.Telemetry.Abstractions;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Dial.Datahub.Telemetry.Client
{
    /// <summary>
    /// Asks the collector's health endpoint of the configuration; a success status code is Healthy,
    /// any other answer or no answer is Unhealthy. The tracker calls it with a bare
    /// HealthCheckContext, so the context's registration is not read.
    /// </summary>
    internal sealed class OtelCollectorHealthCheck : IHealthCheck, IDisposable
    {
        private readonly HttpClient _httpClient = new();
        private readonly DatahubTelemetryConfiguration _configuration;

        public OtelCollectorHealthCheck(DatahubTelemetryConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, _configuration.OtelCollectorHealthCheckEndpoint);

                if (!string.IsNullOrEmpty(_configuration.OtlpAuthToken))
                {
                    request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _configuration.OtlpAuthToken);
                }

                using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

                return response.IsSuccessStatusCode
                    ? HealthCheckResult.Healthy()
                    : HealthCheckResult.Unhealthy($"Health endpoint answered {(int)response.StatusCode}.");
            }
            catch (Exception ex)
            {
                return HealthCheckResult.Unhealthy(exception: ex);
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
