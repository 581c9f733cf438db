/*
 * Contract for creating communicators, with or without a caller-chosen client name, key and flags,
 * plus the wrapped framework beneath them and a message factory.
 */
namespace DcfCommunication.Abstracts;

public interface ICommunicationFactory {
    ICommunicationFramework CreateCommunicator();
    ICommunicationFramework CreateCommunicator(string clientName, string clientSecureKey, List<string> flags);
    IWrappedFramework CreateWrappedFramework(string clientName, string clientSecureKey, List<string> flags);
    IWrappedMessageFactory CreateMessageFactory();
}
