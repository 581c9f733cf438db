using DcfCommunication.Abstracts;
using DcfCommunication.Extensions;

namespace DcfCommunication;

/// <summary>
/// Creates the communicator, the wrapper over the Dial framework and the message factory, so
/// callers never branch on the operating system themselves.
/// </summary>
public sealed class CommunicationFactory : ICommunicationFactory {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static ICommunicationFactory? _defaultInstance;
    public static ICommunicationFactory DefaultInstance {
        get {
            // The outer check skips the lock once the shared factory exists, and the check inside
            // the lock stops two threads from both creating one.
            if (_defaultInstance is not null)
                return _defaultInstance;

            try {
                DefaultInstanceLock.Wait();
                if (_defaultInstance is not null)
                    return _defaultInstance;

                return _defaultInstance ??= new CommunicationFactory();
            } finally {
                DefaultInstanceLock.Release();
            }
        }
    }

    public ICommunicationFramework CreateCommunicator() {
        return new CommunicationFramework(this);
    }

    public ICommunicationFramework CreateCommunicator(string clientName, string clientSecureKey, List<string> flags) {
        return new CommunicationFramework(this, clientName, clientSecureKey, flags);
    }

    /// <summary>
    /// The design program's IPC (Dial.Communication.Net, a stand-in here) is reached on every
    /// system, so its wrapper is used everywhere; the Linux classes, which throw, are not chosen.
    /// </summary>
    public IWrappedFramework CreateWrappedFramework(string clientName, string clientSecureKey, List<string> flags)
        => new WrappedFrameworkWindows(clientName, clientSecureKey, flags);

    public IWrappedMessageFactory CreateMessageFactory()
        => WrappedMessageFactoryWindows.DefaultInstance;
}
