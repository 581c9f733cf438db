/*
 * Thinnest layer over the underlying framework: it looks up client IDs by flag and runs a
 * communicate delegate, returning the framework's bool.
 */
using DcfCommunication.Extensions;
using Dial.Communication.Net;

namespace DcfCommunication.Abstracts;

public interface IWrappedFramework : IDisposable {
    IEnumerable<string> GetClientIDsForFlag(string flag);
    bool Communicate(CommunicateDelegate communicateDelegate);
}
