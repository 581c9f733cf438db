/*
 * Each call creates a fresh, empty framework Message of the requested type and wraps it; callers
 * then add the parts.
 */
using DcfCommunication.Abstracts;
using Dial.Communication.Net;

namespace DcfCommunication;

internal sealed class WrappedMessageFactoryWindows : IWrappedMessageFactory {
    private static IWrappedMessageFactory? _defaultInstance;
    /// <summary>
    /// Lazily created without a lock; with no fields, instances are interchangeable.
    /// </summary>
    public static IWrappedMessageFactory DefaultInstance => _defaultInstance ??= new WrappedMessageFactoryWindows();

    public IWrappedMessage ManufacturerValidRequest()
        => new WrappedMessage(new Message(MessageTypes.ManufValidRequest));

    public IWrappedMessage ManufacturerFeaturesRequest()
        => new WrappedMessage(new Message(MessageTypes.ManufFeaturesRequest));

    public IWrappedMessage UldData() => new WrappedMessage(new Message(MessageTypes.ULDData));
}
