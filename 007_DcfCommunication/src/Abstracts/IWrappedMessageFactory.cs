/*
 * Creates empty messages of the three message types this library sends.
 */
using Dial.Communication.Net;

namespace DcfCommunication.Abstracts;

public interface IWrappedMessageFactory {
    IWrappedMessage ManufacturerValidRequest();
    IWrappedMessage ManufacturerFeaturesRequest();
    IWrappedMessage UldData();
}
