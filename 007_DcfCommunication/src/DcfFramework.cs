/*
 * Public entry point: it builds the messages this library sends and routes them through an
 * ICommunicationFramework obtained from an ICommunicationFactory. Both the communicator and the
 * message factory sit behind Lazy, so no connection is opened until the first call that needs one,
 * and Dispose only releases a communicator that was actually created. A process-wide
 * DefaultInstance built from CommunicationFactory.DefaultInstance can be shared; other instances
 * carry their own connection.
 */
using DcfCommunication.Abstracts;

namespace DcfCommunication;

public sealed class DcfFramework : IDcfFramework {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static IDcfFramework? _defaultInstance;
    public static IDcfFramework DefaultInstance {
        get {
            // Double-checked: the unlocked read returns quickly once set, and the second check
            // under the semaphore stops two first callers from each building an instance.
            if (_defaultInstance is not null)
                return _defaultInstance;

            try {
                DefaultInstanceLock.Wait();
                if (_defaultInstance is not null)
                    return _defaultInstance;
                
                return _defaultInstance ??= new DcfFramework();
                
            } finally {
                DefaultInstanceLock.Release();
            }
        }
    }
    
    private bool _disposed;

    private readonly Lazy<ICommunicationFramework> _framework;
    private readonly Lazy<IWrappedMessageFactory> _messageFactory;

    /// <summary>
    /// Please dispose shared instance
    /// </summary>
    public DcfFramework(ICommunicationFactory factory) {
        // Method groups defer both factory calls until the first Value access, so constructing
        // this object opens nothing.
        _framework = new Lazy<ICommunicationFramework>(factory.CreateCommunicator);
        _messageFactory = new Lazy<IWrappedMessageFactory>(factory.CreateMessageFactory);
    }

    /// <summary>
    /// Dispose needed
    /// </summary>
    public DcfFramework(ICommunicationFactory factory, string clientName, string clientSecureKey, List<string> flags) {
        // The closure keeps the caller's name, key and flags until the communicator is first
        // needed; changes made to the same flags list before then are what the communicator sees.
        _framework = new Lazy<ICommunicationFramework>(() =>
            factory.CreateCommunicator(clientName, clientSecureKey, flags));
        _messageFactory = new Lazy<IWrappedMessageFactory>(factory.CreateMessageFactory);
    }

    /// <summary>
    /// Please dispose shared instance
    /// </summary>
    public DcfFramework() : this(CommunicationFactory.DefaultInstance) { }

    public string[] GetRalnerenClientIds()
        => _framework.Value.GetClientIDsForFlag(Dial.Communication.Net.FlagTypes.FlagTypes.AcceptULD)?.ToArray() ??
           Array.Empty<string>();

    public IWrappedMessage CreateMessageForSendingUlds(byte[] uldBytes, string target) {
        var message = _messageFactory.Value.UldData();
        message.AddPart(KnownMessageParts.Entity, KnownMessageContents.UldData.Entity);
        message.AddPart(KnownMessageParts.EntityVersion, KnownMessageContents.UldData.EntityVersion);
        // Example: a 2-byte array is stored as one byte[] part under ULD, after the Entity part
        // Luminaire and the EntityVersion part 1.
        message.AddPart(KnownMessageParts.Uld, uldBytes);
        message.AddPart(KnownMessageParts.Target, target);

        return message;
    }

    public IWrappedMessage CreateMessageForManufValidRequest(string manufacturer) {
        var message = _messageFactory.Value.ManufacturerValidRequest();
        message.AddPart(KnownMessageParts.ManufacturerName, manufacturer);
        return message;
    }

    public IWrappedMessage CreateMessageForManufFeatureRequest(string manufacturer) {
        var message = _messageFactory.Value.ManufacturerFeaturesRequest();
        message.AddPart(KnownMessageParts.ManufacturerName, manufacturer);
        return message;
    }

    public bool SendMessage(IWrappedMessage message, params string[] destinations)
        => destinations.Length != 0 && _framework.Value.SendMessage(message, destinations);

    public IWrappedMessage SendMessageWithReply(IWrappedMessage message)
        => _framework.Value.SendMessageWithReply(message);

    public T SendMessageWithReply<T>(IWrappedMessage message, Func<IWrappedMessage, T> action)
        => _framework.Value.SendMessageWithReply(message, action);

    public void SendMessageWithReply(IWrappedMessage message, Action<IWrappedMessage> action)
        => _framework.Value.SendMessageWithReply(message, action);

    public void Dispose() {
        if (_disposed) return;
        _disposed = true;
        // Checking IsValueCreated avoids opening a connection just to close it.
        if (_framework.IsValueCreated)
            _framework.Value.Dispose();

        GC.SuppressFinalize(this);
    }

    ~DcfFramework() {
        if (_disposed) return;
        if (_framework.IsValueCreated)
            _framework.Value.Dispose();
    }
}
