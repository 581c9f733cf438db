/*
 * Base class for telemetry trackers. A derived tracker fills its properties, and TryTrack queues
 * the instance for a single consumer that serializes it to JSON and, if enabled, persists it as a
 * file blob. TrySend drains that queue, checks the collector's health and writes the latest
 * payload through a dedicated tracking logger, then drops its blob. ActivateTracker sets up the
 * loggers, the health check and storage, and it starts a background pass that resends blobs still
 * in storage. A semaphore admits one consumer at a time, and Dispose cancels pending work.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.Datahub.Telemetry.Client.Extensions;
using Dial.Datahub.Telemetry.Tracking.Converter;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using OpenTelemetry.PersistentStorage.Abstractions;
using OpenTelemetry.PersistentStorage.FileSystem;
using OpenTelemetry.Resources;

namespace Dial.Datahub.Telemetry.Tracking;

/// <summary>
/// Base class for all trackers.
/// </summary>
public abstract class Tracker : ITracker, IDisposable
{
    /// <summary>
    /// Starts as a no-op logger so the diagnostic calls work before ActivateTracker replaces it.
    /// </summary>
    private ILogger _logger = NullLogger<Tracker>.Instance;
    /// <summary>
    /// Null until ActivateTracker sets it; while it is null, CheckOtelCollectorHealthAsync reports
    /// Unhealthy.
    /// </summary>
    internal IHealthCheck? _otelCollectorHealthCheck;
    internal bool _useFilePersistence;

    private readonly HealthCheckContext _healthCheckContext = new();

    /// <summary>
    /// Holds at most 10 queued trackers. When full, a write drops the oldest entry, so TryWrite
    /// still succeeds. There are many writers and one reader, and the _consuming semaphore enforces
    /// the single reader.
    /// </summary>
    private readonly Channel<Tracker> _trackingQueue =
        Channel.CreateBounded<Tracker>(new BoundedChannelOptions(10)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = true,
            SingleWriter = false
        });

    private FileBlobProvider? _persistentFileBlobProvider;
    /// <summary>
    /// The latest serialized payload and the blob with its persisted copy; a successful send clears
    /// both, and a failed send keeps them for the next try.
    /// </summary>
    private PersistentBlob? _currentBlob;
    private string? _currentContent;

    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Capacity 1, so only one ConsumeChannelAsync drains the queue at a time.
    /// </summary>
    private readonly SemaphoreSlim _consuming = new(1, 1);

    private ILoggerFactory? _trackingLoggerFactory;
    private ILogger? _trackingLogger;

    private bool _disposed;

    /// <summary>
    /// Contains the formatting rules for serialization
    /// </summary>
    private static readonly JsonSerializerOptions _serializerOptions =
        new JsonSerializerOptions
        {
            Converters =
            {
                new MultidimensionalDoubleArrayConverter()
            }
        };

    void ITracker.ActivateTracker(
        IHealthCheck otelCollectorHealthCheck,
        ILoggerFactory loggerFactory,
        DatahubTelemetryConfiguration configuration)
    {
        _logger = loggerFactory.CreateLogger(GetType().FullName ?? "Tracker");
        // The ??= builds the tracking logger factory only once, so a second activation reuses it
        // while _logger is replaced.
        _trackingLoggerFactory ??= LoggerFactory.Create(builder =>
            builder
                .SetupTrackingLogging(
                    configuration,
                    ResourceBuilder.CreateDefault()
                        .Configure(configuration, _logger),
                    _logger));
        _trackingLogger = _trackingLoggerFactory.CreateLogger(
            GetType().FullName ?? "Tracker");

        try
        {
            _logger.MethodCalled(nameof(ITracker.ActivateTracker));

            _useFilePersistence = configuration.UseFilePersistence;

            _otelCollectorHealthCheck = otelCollectorHealthCheck;

            // Persistence needs both the flag and a directory; without a directory it is turned
            // off.
            var storageDirectory = configuration.UseFilePersistence
                ? configuration.OfflineStorageDirectory
                : null;

            if (storageDirectory is null)
            {
                _useFilePersistence = false;
            }

            if (_useFilePersistence && storageDirectory is not null
                                    && !storageDirectory.Exists)
            {
                try
                {
                    _logger.BootstrapDebugLog("Try to create storage directory");

                    // A failed create only disables persistence, and activation goes on without
                    // it.
                    storageDirectory.Create();
                }
                catch
                {
                    _logger.BootstrapDebugLog("Failed to create storage directory");
                    _useFilePersistence = false;
                }
            }

            if (!_useFilePersistence || storageDirectory is null
                                     || !storageDirectory.Exists)
            {
                _logger.BootstrapDebugLog("File persistence is disabled or storage directory does not exist.");
                return;
            }

            // In the library's constructor order: a size cap of 50×1024×1024 = 52,428,800 bytes,
            // maintenance every 120,000 ms, retention of 2×24×3,600,000 = 172,800,000 ms (two
            // days) and a 60,000 ms write timeout.
            _persistentFileBlobProvider = new FileBlobProvider(
                storageDirectory.FullName,
                50 * 1024 * 1024,
                120000,
                2 * 24 * 3600000,
                60000
            );

            // Resends stored blobs in the background without awaiting; that method logs its own
            // exceptions.
            _ = Task.Run(SendPersistedMessagesAsync);
        }
        catch (Exception ex)
        {
            _logger.UnhandledException(ex);
            throw;
        }
        finally
        {
            _logger.MethodFinished(nameof(ITracker.ActivateTracker));
        }
    }

    // Common properties

    /// <summary>
    /// The instance id of the service instance.
    /// </summary>
    public string? ServiceInstanceId { get; set; }
    
    /// <summary>
    /// Session ID.
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    /// Date and time, when the tracked activity started.
    /// </summary>
    public DateTime? StartedAt { get; set; }

    /// <summary>
    /// Date and time, when the tracked activity finished.
    /// </summary>
    public DateTime? FinishedAt { get; set; }

    /// <summary>
    /// Checks the health of the otel collector using the configured health check.
    /// </summary>
    public async Task<HealthStatus> CheckOtelCollectorHealthAsync()
    {
        _logger.MethodCalled(nameof(CheckOtelCollectorHealthAsync));
        try
        {
            if (_otelCollectorHealthCheck is not null)
            {
                // Only a Healthy result lets TrySend and the resend loop log a message.
                var result = await _otelCollectorHealthCheck
                    .CheckHealthAsync(_healthCheckContext)
                    .ConfigureAwait(false);

                return result.Status;
            }

            _logger.BootstrapDebugLog("Otel collector health check is not available.");

            return HealthStatus.Unhealthy;
        }
        finally
        {
            _logger.MethodFinished(nameof(CheckOtelCollectorHealthAsync));
        }
    }

    /// <summary>
    /// Queues the tracked data for sending.
    /// </summary>
    public bool TryTrack()
    {
        try
        {
            _logger.MethodCalled(nameof(TryTrack));
            
            // Queues this instance itself, not a copy, so property changes made before the
            // consumer runs appear in its payload.
            var written = _trackingQueue.Writer.TryWrite(this);

            // Tries the consumer without waiting and does not await it; if another consumer holds
            // the semaphore, the entry stays queued for a later drain, such as the one TrySend
            // waits for.
            ConsumeChannelAsync(false, _cts.Token);
                
            return written;
        }
        catch (Exception ex)
        {
            _logger.UnhandledException(ex);
            throw;
        }
        finally
        {
            _logger.MethodFinished(nameof(TryTrack));
        }
    }

    private async Task ConsumeChannelAsync(bool waitForSemaphore, CancellationToken ct)
    {
        var acquired = false;

        try
        {
            _logger.MethodCalled(nameof(ConsumeChannelAsync));

            // TrySend waits for the semaphore so that its drain is complete, while TryTrack uses a
            // zero timeout and gives up when the semaphore is busy.
            acquired = waitForSemaphore
                ? await _consuming.WaitAsync(Timeout.Infinite, ct).ConfigureAwait(false)
                : await _consuming.WaitAsync(0, ct).ConfigureAwait(false);

            if (!acquired)
            {
                return;
            }

            // Drains until the queue is empty, and each entry overwrites _currentContent; after
            // three queued entries only the third one's JSON remains to send.
            while (_trackingQueue.Reader.TryRead(out var message))
            {
                ct.ThrowIfCancellationRequested();

                // Uses the runtime type so derived properties are included; the options' converter
                // writes double[,] properties as nested arrays, which System.Text.Json does not
                // handle by itself.
                _currentContent = JsonSerializer.Serialize(message, GetType(), _serializerOptions);

                if (!_useFilePersistence)
                {
                    continue;
                }

                if (_persistentFileBlobProvider?.TryCreateBlob(System.Text.Encoding.UTF8.GetBytes(_currentContent), out var blob) ==
                    true && blob is not null)
                {
                    // Replaces the previous blob so this tracker keeps track of one blob; if the
                    // old blob can't be deleted, the new one isn't recorded.
                    if (_currentBlob is not null)
                    {
                        if (!_currentBlob.TryDelete())
                        {
                            continue;
                        }
                    }

                    _currentBlob = blob;
                }
                else
                {
                    // The payload stays in _currentContent for TrySend even when persisting it
                    // fails.
                    _logger.UnhandledException(
                        new InvalidOperationException(
                            $"Failed to persist tracking blob for {GetType().Name}."));
                }
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            // Only logged, because TryTrack does not await this task.
            _logger.UnhandledException(ex);
        }
        finally
        {
            _logger.MethodFinished(nameof(ConsumeChannelAsync));

            // Releases only what was acquired, since releasing a free capacity-1 semaphore throws
            // SemaphoreFullException.
            if (acquired)
            {
                _consuming.Release();
            }
        }
    }

    /// <summary>
    /// Returns true only when the latest payload was logged. Empty content or an unhealthy
    /// collector returns false and keeps the content and blob for a retry.
    /// </summary>
    public async Task<bool> TrySend()
    {
        try
        {
            _logger.MethodCalled(nameof(TrySend));

            await ConsumeChannelAsync(true, _cts.Token)
                .ConfigureAwait(false);

            if (string.IsNullOrEmpty(_currentContent))
            {
                _logger.BootstrapDebugLog("No content to send.");
                
                return false;
            }
            
            var health = await CheckOtelCollectorHealthAsync().ConfigureAwait(false);

            if (health != HealthStatus.Healthy)
            {
                _logger.BootstrapDebugLog("Otel collector is not healthy.");
                
                return false;
            }
            
            // _trackingLogger is set only in ActivateTracker, the same call that sets the health
            // check, so an unactivated tracker stops at the Unhealthy result above.
            _trackingLogger!.TrackingMessage(_currentContent, GetType().Name);

            // Clearing the state only after logging makes the next TrySend return false until
            // something new is tracked.
            _currentBlob?.TryDelete();
            _currentContent = null;
            _currentBlob = null;
            
            _logger.BootstrapDebugLog($"Tracking message sent successfully.");

            return true;
        }
        catch (Exception ex)
        {
            _logger.UnhandledException(ex);
            throw;
        }
        finally
        {
            _logger.MethodFinished(nameof(TrySend));
        }
    }

    /// <summary>
    /// Leases each blob for 1000 ms, then reads it, logs it and deletes it. The loop stops at the
    /// first unreadable blob or unhealthy collector, and that blob stays in storage.
    /// </summary>
    internal async Task SendPersistedMessagesAsync()
    {
        try
        {
            _logger.MethodCalled(nameof(SendPersistedMessagesAsync));

            while (_persistentFileBlobProvider?.TryGetBlob(out var blob) == true &&
                   blob?.TryLease(1000) == true)
            {
                if (!blob.TryRead(out var data))
                {
                    break;
                }

                // Decodes the UTF-8 bytes written by ConsumeChannelAsync back into JSON text.
                var message =
                    System.Text.Encoding.UTF8.GetString(data);

                var health = await CheckOtelCollectorHealthAsync().ConfigureAwait(false);

                if (health != HealthStatus.Healthy)
                {
                    break;
                }

                _trackingLogger!.TrackingMessage(message, GetType().Name);
                
                blob.TryDelete();
            }
            
            _logger.MethodFinished(nameof(SendPersistedMessagesAsync));
        }
        catch (Exception ex)
        {
            // Nobody awaits this Task.Run, so errors are only logged.
            _logger.UnhandledException(ex);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose method used for cleaning up all resources used by the tracker.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // With disposing false, only the flag is set and managed members are left alone.
        if (!disposing)
        {
            return;
        }

        // Cancelling signals a running drain to stop at its next cancellation check.
        _cts.Cancel();
        _cts.Dispose();
        _consuming.Dispose();
        _persistentFileBlobProvider?.Dispose();
        _trackingLoggerFactory?.Dispose();
    }
}
