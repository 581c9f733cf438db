/*
 * IWrappedMessageFactory whose every method throws PlatformNotSupportedException naming the method
 * and the OS version, so no message can be built through it.
 */
using DcfCommunication.Abstracts;
using Dial.Communication.Net;

namespace DcfCommunication;

internal sealed class WrappedMessageFactoryLinux : IWrappedMessageFactory {
    private static IWrappedMessageFactory? _defaultInstance;
    /// <summary>
    /// Created on first access with ??= and no lock; the class holds no state, so any extra
    /// instance from a race behaves the same.
    /// </summary>
    public static IWrappedMessageFactory DefaultInstance => _defaultInstance ??= new WrappedMessageFactoryLinux();

    public IWrappedMessage ManufacturerValidRequest()
        => throw new PlatformNotSupportedException($"{nameof(ManufacturerValidRequest)} is not supported on {Environment.OSVersion}");

    public IWrappedMessage ManufacturerFeaturesRequest()
        => throw new PlatformNotSupportedException($"{nameof(ManufacturerFeaturesRequest)} is not supported on {Environment.OSVersion}");

    public IWrappedMessage UldData()
        => throw new PlatformNotSupportedException($"{nameof(UldData)} is not supported on {Environment.OSVersion}");
}
