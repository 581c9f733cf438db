namespace Dial.Datahub.Telemetry.Abstractions;

/// <summary>
///     Defines an accessor for retrieving the client's IP address in a Blazor Server circuit.
/// </summary>
public interface ICircuitIpAccessor
{
    /// <summary>
    ///     Gets the IP address of the client associated with the current circuit.
    /// </summary>
    /// <value>
    ///     The client's IP address as a <see cref="string" />.
    /// </value>
    string ClientIpAddress { get; set; }
}
