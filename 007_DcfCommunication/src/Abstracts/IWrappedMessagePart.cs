/*
 * Wrapper over one message part that reads it as a string, or reads its string and bool child
 * parts by key.
 */
using Dial.Communication.Net;

namespace DcfCommunication.Abstracts;

public interface IWrappedMessagePart {
    MessagePart DcfMessagePart {
        get;
    }

    bool TryGetString(out string part);
    List<string> GetStrings(string key);
    bool TryGetBoolPart(string key, out bool part, int idx = 0);
}
