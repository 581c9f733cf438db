/*
 * Sending contract over the wrapped framework: sends to named destinations return a bool, and the
 * reply variants hand the reply back directly, through a function or through a callback.
 */
namespace DcfCommunication.Abstracts;

/// <summary>
/// Don't use directly use CommunicationFactory
/// </summary>
public interface ICommunicationFramework : IDisposable {
    bool IsRunnable { get; }
    IEnumerable<string> GetClientIDsForFlag(string flag);
    bool SendMessage(IWrappedMessage message, params string[] destinations);
    IWrappedMessage SendMessageWithReply(IWrappedMessage message);
    T SendMessageWithReply<T>(IWrappedMessage message, Func<IWrappedMessage, T> action);
    void SendMessageWithReply(IWrappedMessage message, Action<IWrappedMessage> action);
}
