/*
 * Wraps one message part and reads typed values from it or from the child parts stored under a
 * key, reporting a type mismatch as false rather than throwing.
 */
using DcfCommunication.Abstracts;
using Dial.Communication.Net;
using Dial.Communication.Net.Interfaces;

namespace DcfCommunication;

public class WrappedMessagePart : IWrappedMessagePart {
    public MessagePart DcfMessagePart {
        get;
    }

    public WrappedMessagePart(MessagePart messagePart) => DcfMessagePart = messagePart;

    public bool TryGetString(out string part) {
        part = string.Empty;
        if (DcfMessagePart.DataType != DataType.String)
            return false;

        part = DcfMessagePart.String();
        return true;
    }

    /// <summary>
    /// Child parts of other types are skipped, so a key with one string part and one bool part
    /// yields a one-item list.
    /// </summary>
    public List<string> GetStrings(string key) => GetParts(key)
        .Where(x => x.DataType == DataType.String)
        .Select(x => x.String())
        .ToList();

    public bool TryGetBoolPart(string key, out bool part, int idx = 0) {
        part = false;
        var parts = GetParts(key);
        if (idx >= parts.Count)
            return false;

        var dcfPart = parts[idx];
        // A wrong type and an index past the end both return false with part left false, so the
        // caller cannot tell them apart.
        if (dcfPart.DataType != DataType.Boolean)
            return false;

        part = dcfPart.Boolean();
        return true;
    }
    private List<MessagePart> GetParts(string key) => DcfMessagePart.GetParts(key).ToList();
}
