/*
 * Wrapper over a framework Message that adds string, int or byte[] parts by key and reads parts
 * back by key and index.
 */
using Dial.Communication.Net;

namespace DcfCommunication.Abstracts;

public interface IWrappedMessage {
    Message DcfMessage {
        get;
    }

    void AddPart(string key, string value);
    void AddPart(string key, int value);
    void AddPart(string key, byte[] value);
    bool TryGetPart(string key, out IWrappedMessagePart? part, int idx = 0);
    List<IWrappedMessagePart> GetParts(string key);
}
