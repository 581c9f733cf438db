/*
 * Wraps one framework Message, forwarding adds and turning the parts stored under a key into
 * WrappedMessagePart objects.
 */
using System.Collections.Generic;
using System.Linq;
using DcfCommunication.Abstracts;
using Dial.Communication.Net;

namespace DcfCommunication;

public class WrappedMessage : IWrappedMessage {
    public Message DcfMessage {
        get;
    }

    public WrappedMessage(Message dcfMessage) => DcfMessage = dcfMessage;

    public void AddPart(string key, string value) => DcfMessage.AddPart(key, value);
    public void AddPart(string key, int value) => DcfMessage.AddPart(key, value);
    public void AddPart(string key, byte[] value) => DcfMessage.AddPart(key, value);

    public bool TryGetPart(string key, out IWrappedMessagePart? part, int idx = 0) {
        part = null;
        var parts = GetParts(key);
        // Example: with two parts under the key, idx 1 returns the second, while idx 2 returns
        // false with part left null.
        if (idx >= parts.Count) return false;
        part = parts[idx];
        return true;
    }

    /// <summary>
    /// Builds a new list of new wrappers on every call.
    /// </summary>
    public List<IWrappedMessagePart> GetParts(string key)
        => DcfMessage.GetParts(key).Select(x => new WrappedMessagePart(x)).ToList<IWrappedMessagePart>();
}
