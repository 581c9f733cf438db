/*
 * Adapts an IWrappedFramework to ICommunicationFramework: every send runs inside the wrapper's
 * Communicate call, and replies come back as WrappedMessage objects. The wrapper is created in the
 * constructor from the factory and owned by this object, and the _disposed flag keeps a second
 * Dispose or the finalizer from releasing it again. Callers outside the library reach it through
 * DcfFramework.
 */
using DcfCommunication.Abstracts;
using Dial.Communication.Net;

namespace DcfCommunication;

/// <summary>
///     Don’t use this class directly -
///     use the DCF classes: Instead use <see cref="DcfFramework" />
/// </summary>
internal sealed class CommunicationFramework : ICommunicationFramework {
    private readonly IWrappedFramework _framework;

    private bool _disposed;

    public bool IsRunnable {
        get;
    }

    /// <summary>
    /// Dispose needed. Registers this program under its own name, without a secure key, as a client
    /// that offers luminaire data.
    /// </summary>
    public CommunicationFramework(ICommunicationFactory factory)
        : this(factory, AppDomain.CurrentDomain.FriendlyName, string.Empty,
            new List<string> { Dial.Communication.Net.FlagTypes.FlagTypes.OfferULD }) {
    }

    /// <summary>
    /// Dispose needed
    /// </summary>
    public CommunicationFramework(ICommunicationFactory factory, string clientName, string clientSecureKey,
        List<string> flags) {
        _framework = factory.CreateWrappedFramework(clientName, clientSecureKey, flags);
        // True only when the factory handed back the Windows wrapper, the one whose calls do not
        // throw.
        IsRunnable = _framework is WrappedFrameworkWindows;
    }

    public IEnumerable<string> GetClientIDsForFlag(string flag) => _framework.GetClientIDsForFlag(flag);

    public bool SendMessage(IWrappedMessage message, params string[] destinations)
        => _framework.Communicate(communicator => {
            // Each destination gets its own Send of the same underlying message and the per-send
            // reply is discarded; the returned bool is Communicate's, not a per-destination
            // result.
            foreach (var destination in destinations)
                communicator.Send(destination, message.DcfMessage, out _);
        });

    public IWrappedMessage SendMessageWithReply(IWrappedMessage message)
        => SendMessageWithReply(message, replyMessage => replyMessage);

    public T SendMessageWithReply<T>(IWrappedMessage message, Func<IWrappedMessage, T> action) {
        // Stays default(T) if Communicate never runs the delegate.
        var result = default(T);
        _framework.Communicate(
            communicator => {
                communicator.Send(message.DcfMessage, out Message replyMessage);
                // A null reply reaches the action as null rather than as an empty wrapper.
                result = action.Invoke(replyMessage is null ? null : new WrappedMessage(replyMessage));
            });
        return result;
    }

    public void SendMessageWithReply(IWrappedMessage message, Action<IWrappedMessage> action)
        => _framework.Communicate(
            communicator => {
                communicator.Send(message.DcfMessage, out Message replyMessage);
                action.Invoke(replyMessage is null ? null : new WrappedMessage(replyMessage));
            });

    public void Dispose() {
        if (_disposed) return;
        _disposed = true;
        _framework.Dispose();
        GC.SuppressFinalize(this);
    }

    ~CommunicationFramework() {
        if (_disposed) return;
        _disposed = true;
        _framework?.Dispose();
    }
}
