/*
 * Base type for telemetry events that queue themselves, persist their JSON to a file-backed blob
 * store, and emit that JSON as an information log entry once a collector health check reports
 * healthy. TryTrack puts the instance into a bounded channel and starts a non-blocking consumer.
 * The consumer, limited to one at a time by a one-slot semaphore, serializes each queued item and
 * keeps the newest blob and its content in shared fields. TrySend waits for that consumer, checks
 * health, logs the content and deletes the blob. Construction also starts a background pass that
 * emits and deletes blobs already in the storage directory.
 */
namespace Landeno.Datahub.Telemetry.Tracking;

using System.Buffers;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Landeno.Datahub.Telemetry.Abstractions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using OpenTelemetry.PersistentStorage.Abstractions;
using OpenTelemetry.PersistentStorage.FileSystem;

public abstract class Tracker : ITracker, IDisposable
{
    /// <summary>
    /// Capacity is 10, and when full the oldest entry is discarded, so writing succeeds even under
    /// bursts. SingleReader matches the semaphore that admits only one consumer.
    /// </summary>
    private readonly Channel<Tracker> _trackingQueue = Channel.CreateBounded<Tracker>(new BoundedChannelOptions(10)
    {
        FullMode = BoundedChannelFullMode.DropOldest,
        SingleReader = true,
        SingleWriter = false,
    });

    private readonly HealthCheckContext _healthCheckContext = new();
    private readonly FileBlobProvider? _persistentFileBlobProvider;
    private readonly CancellationTokenSource _cts = new();
    private readonly SemaphoreSlim _consuming = new(1, 1);
    /// <summary>
    /// The newest successfully persisted blob and its JSON, shared between the consumer and
    /// TrySend, which clears both after a successful send.
    /// </summary>
    private PersistentBlob? _currentBlob;
    private string? _currentContent;
    private readonly ILogger? _logger;
    internal readonly IHealthCheck? _otelCollectorHealthCheck;
    private bool _disposed;
    private static readonly JsonSerializerOptions _serializerOptions = new();
    public string ServiceInstanceId { get; set; }

    public string SessionId { get; set; }

    public DateTime? StartedAt { get; set; }

    public DateTime? FinishedAt { get; set; }

    protected Tracker(
        IHealthCheck otelCollectorHealthCheck,
        DirectoryInfo storage,
        ILogger logger)
    {
        // If any dependency is null, the provider, logger and health check all stay null. TryTrack
        // and TrySend then return false, and CheckOtelCollectorHealthAsync reports Unhealthy.
        if (otelCollectorHealthCheck is null || storage is null || logger is null)
        {
            return;
        }

        if (!storage.Exists)
        {
            storage.Create();
        }

        _logger = logger;

        // The arguments are the directory, a 50 MB size cap, a 2-minute maintenance period, a
        // 48-hour retention period and a 1-minute write timeout, all in milliseconds except the
        // size.
        _persistentFileBlobProvider = new FileBlobProvider(
            storage.FullName,
            52428800L, // 50 MB
            120000,
            172800000L,
            60000
        );

        _otelCollectorHealthCheck = otelCollectorHealthCheck;

        // Fire and forget: send any messages left over from a previous run.
        _ = Task.Run(SendPersistedMessagesAsync);
    }

    public async Task<HealthStatus> CheckOtelCollectorHealthAsync()
    {
        if (_otelCollectorHealthCheck is null)
        {
            return HealthStatus.Unhealthy;
        }

        HealthCheckResult result = await _otelCollectorHealthCheck.CheckHealthAsync(_healthCheckContext, CancellationToken.None).ConfigureAwait(false);
        return result.Status;
    }

    public bool TryTrack()
    {
        if (_persistentFileBlobProvider is null)
        {
            return false;
        }

        // Every queued item is this same instance, so its JSON captures the property values at the
        // moment the consumer reads it, not when TryTrack was called.
        bool written = _trackingQueue.Writer.TryWrite(this);

        // Fire-and-forget worker. If another worker is already running, the semaphore makes this one return.
        _ = ConsumeChannelAsync(false, _cts.Token);

        // The result is true whenever the channel is open, even if an older entry was dropped to
        // make room.
        return written;
    }

    private async Task ConsumeChannelAsync(bool waitForSemaphore, CancellationToken ct)
    {
        bool isSemaphoreAcquired;
        // Only one consumer at a time
        if (waitForSemaphore)
        {
            // TrySend waits indefinitely so the queue is fully drained before it reads
            // _currentBlob; TryTrack passes zero and gives up at once if a consumer is already
            // running.
            isSemaphoreAcquired = await _consuming.WaitAsync(Timeout.Infinite, ct).ConfigureAwait(false);
        }
        else
        {
            isSemaphoreAcquired = await _consuming.WaitAsync(0, ct).ConfigureAwait(false);
        }

        if (!isSemaphoreAcquired)
        {
            return;
        }

        try
        {
            while (_trackingQueue.Reader.TryRead(out Tracker? tracker))
            {
                ct.ThrowIfCancellationRequested();

                // Serializing with the runtime type includes the properties of the derived
                // tracker, not just the base class members.
                _currentContent = JsonSerializer.Serialize(tracker, GetType(), _serializerOptions);
                if (_persistentFileBlobProvider!.TryCreateBlob(Encoding.UTF8.GetBytes(_currentContent), out PersistentBlob? persistedBlob) && persistedBlob is not null)
                {
                    // we have an old persisted blob. Can be deleted when the new blob was successfully persisted.
                    if (_currentBlob is not null)
                    {
                        if (!_currentBlob.TryDelete())
                        {
                            // The old blob could not be deleted; keep it as the current blob and try again with the next message.
                            continue;
                        }
                    }

                    // Only the latest message is kept as current; earlier ones are replaced and
                    // their blobs deleted, so TrySend emits just the newest.
                    _currentBlob = persistedBlob;
                }
                else
                {
                    // the blob was not persisted -> anyway we are not able to send the tracking event.
                    _logger?.UnhandledException(new InvalidOperationException($"Failed to persist tracking blob for {GetType().Name}."), nameof(ConsumeChannelAsync));
                }
            }
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (Exception ex)
        {
            _logger?.UnhandledException(ex);
        }
        finally
        {
            // Releasing in finally lets later TryTrack or TrySend calls consume again even after a
            // failure or cancellation.
            _consuming.Release();
        }
    }

    public async Task<bool> TrySend()
    {
        if (_otelCollectorHealthCheck is null || _logger is null)
        {
            return false;
        }

        // Items left behind when a TryTrack consumer was skipped are processed here before the
        // current blob is checked.
        await ConsumeChannelAsync(true, _cts.Token).ConfigureAwait(false);

        if (_currentBlob is null || string.IsNullOrEmpty(_currentContent))
        {
            return false;
        }

        HealthStatus healthResult = await CheckOtelCollectorHealthAsync().ConfigureAwait(false);
        // When the collector is not healthy, the blob and content are kept, so a later TrySend
        // retries the same message; the blob also stays on disk for a later startup pass over the
        // same directory.
        if (healthResult != HealthStatus.Healthy)
        {
            return false;
        }

        // Sending means writing an Information log entry with the JSON and the derived type's
        // name; the blob is deleted only after that.
        _logger.TrackingMessage(_currentContent, GetType().Name);
        _currentBlob.TryDelete();

        _currentContent = null;
        _currentBlob = null;

        return true;
    }

    internal async Task SendPersistedMessagesAsync()
    {
        try
        {
            _logger?.MethodCalled();
            while (true)
            {
                // The pass stops at the first blob it cannot get, lease for 1000 ms or read, or as
                // soon as the collector is unhealthy. Any remaining blobs stay on disk for a later
                // pass.
                if (!_persistentFileBlobProvider!.TryGetBlob(out PersistentBlob? blob))
                {
                    break;
                }

                if (blob is null)
                {
                    break;
                }

                if (!blob.TryLease(1000))
                {
                    break;
                }

                if (!blob.TryRead(out byte[]? data))
                {
                    break;
                }

                string message = Encoding.UTF8.GetString(data!);
                HealthStatus health = await CheckOtelCollectorHealthAsync().ConfigureAwait(false);
                if (health != HealthStatus.Healthy)
                {
                    break;
                }

                // When this pass is started by the constructor, the logger and provider are
                // already set, which the null-forgiving operators depend on.
                _logger!.TrackingMessage(message, GetType().Name);

                blob.TryDelete();
            }

            _logger?.MethodFinished();
        }
        catch (Exception ex)
        {
            _logger?.UnhandledException(ex);
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The _disposed flag makes repeated calls no-ops.
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        if (!disposing)
        {
            return;
        }

        // Cancelling first lets a running consumer stop at its next cancellation check before the
        // semaphore and provider are disposed.
        _cts.Cancel();
        _cts.Dispose();
        _consuming.Dispose();

        _persistentFileBlobProvider?.Dispose();
    }
}
