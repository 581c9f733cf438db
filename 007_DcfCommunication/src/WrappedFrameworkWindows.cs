/*
 * Owns one underlying Framework connection, built with the caller's client name, key and flags,
 * and forwards client lookups and communicate calls to it; the connection is released through
 * Dispose or the finalizer.
 */
using DcfCommunication.Abstracts;
using DcfCommunication.Extensions;
using Dial.Communication.Net;

namespace DcfCommunication;

internal sealed class WrappedFrameworkWindows : IWrappedFramework {
    /// <summary>
    /// Static, so construction of every Framework through this class is serialized across the
    /// process; Communicate calls do not go through it.
    /// </summary>
    private static readonly SemaphoreSlim SyncCommunication = new(1, 1);
    private readonly Framework _framework;
    private bool _disposed;

    public WrappedFrameworkWindows(string clientName, string clientSecureKey, List<string> flags) {
        _framework = SyncCommunication.Sync(() => new Framework(clientName, clientSecureKey, flags, null, true));
    }

    /// <summary>
    /// A null list from the framework becomes an empty array.
    /// </summary>
    public IEnumerable<string> GetClientIDsForFlag(string flag) =>
        _framework.GetClientIDsForFlag(flag) ?? Array.Empty<string>();

    public bool Communicate(CommunicateDelegate communicateDelegate) => _framework.Communicate(communicateDelegate);

    private void Dispose(bool disposing) {
        if (_disposed) return;
        _disposed = true;
        _framework?.Dispose();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~WrappedFrameworkWindows() => Dispose(false);
}
