/*
 * High-level contract for callers: it builds the ULD, manufacturer-valid and manufacturer-feature
 * request messages, lists client IDs through GetRalnerenClientIds, and sends messages with or
 * without waiting for a reply; implementations hold a connection and are disposable.
 */
using Dial.Communication.Net.FlagTypes;

namespace DcfCommunication.Abstracts;

public interface IDcfFramework : IDisposable {
    string[] GetRalnerenClientIds();
    IWrappedMessage CreateMessageForSendingUlds(byte[] uldBytes, string target);
    IWrappedMessage CreateMessageForManufValidRequest(string manufacturer);
    IWrappedMessage CreateMessageForManufFeatureRequest(string manufacturer);
    bool SendMessage(IWrappedMessage message, params string[] destinations);
    IWrappedMessage SendMessageWithReply(IWrappedMessage message);
    T SendMessageWithReply<T>(IWrappedMessage message, Func<IWrappedMessage, T> action);
    void SendMessageWithReply(IWrappedMessage message, Action<IWrappedMessage> action);
}
