/*
 * IWrappedFramework that opens no connection: both the lookup and Communicate throw
 * PlatformNotSupportedException naming the member and the current OS version, and Dispose has
 * nothing to release. A single shared instance is offered through a semaphore-guarded
 * DefaultInstance.
 */
using DcfCommunication.Abstracts;
using Dial.Communication.Net;

namespace DcfCommunication;

internal sealed class WrappedFrameworkLinux : IWrappedFramework {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static IWrappedFramework? _defaultInstance;
    public static IWrappedFramework DefaultInstance {
        get {
            if (_defaultInstance is not null)
                return _defaultInstance;

            try {
                DefaultInstanceLock.Wait();
                if (_defaultInstance is not null)
                    return _defaultInstance;
                
                return _defaultInstance ??= new WrappedFrameworkLinux();
                
            } finally {
                DefaultInstanceLock.Release();
            }
        }
    }
    public IEnumerable<string> GetClientIDsForFlag(string flag)
        => throw new PlatformNotSupportedException($"{nameof(GetClientIDsForFlag)} is not supported on {Environment.OSVersion}");

    public bool Communicate(CommunicateDelegate communicateDelegate)
        => throw new PlatformNotSupportedException($"{nameof(Communicate)} is not supported on {Environment.OSVersion}");

    /// <summary>
    /// Empty because the class holds no connection or other state to release.
    /// </summary>
    public void Dispose() { }
}
