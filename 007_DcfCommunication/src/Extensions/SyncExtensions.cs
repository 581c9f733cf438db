/*
 * Runs a function while holding a SemaphoreSlim, releasing it in finally even when the function
 * throws.
 */
#nullable enable
namespace DcfCommunication.Extensions;

public static class SyncExtensions {
    public static T Sync<T>(this SemaphoreSlim semaphoreSlim, Func<T> func) {
        try {
            semaphoreSlim.Wait();
            return func();
        } finally {
            semaphoreSlim.Release();
        }
    }
}
