using System.Collections.Generic;

namespace Dial.Datahub.Telemetry.Abstractions.Interfaces;

/// <summary>
///     Provides a contract for managing a collection of custom attributes using key-value
///     pairs.
/// </summary>
/// <remarks>
///     Implement this interface to enable components to dynamically add, update, and remove
///     arbitrary metadata through a shared attribute collection. This is useful for scenarios such
///     as telemetry, logging, or OpenTelemetry integration, where extensible contextual data is
///     required.
/// </remarks>
public interface ICustomAttributesProvider
{
    /// <summary>
    ///     Gets the collection of attributes associated with a DATAHUB telemetry log.
    /// </summary>
    /// <remarks>
    ///     Attributes are typically used to enrich logs with contextual metadata,   such as user IDs,
    ///     request IDs, or operation names, which can be beneficial for filtering and analyzing logs. The
    ///     returned collection represents a snapshot of the current attributes and is read-only. Attempts to
    ///     modify the collection will not affect the underlying log.
    /// </remarks>
    IReadOnlyList<KeyValuePair<string, object?>> Attributes { get; }

    /// <summary>
    ///     Adds or updates a custom attribute with the specified key and value.
    /// </summary>
    /// <param name="key">The name of the custom attribute to set. Cannot be null or empty.</param>
    /// <param name="value">
    ///     The value to assign to the custom attribute with the specified key. Can be null.
    /// </param>
    /// <returns><see langword="true" /> if the attributes were successfully set; otherwise,<see langword="false" />.</returns>
    bool SetAttribute(string key, object? value);

    /// <summary>
    ///     Removes all custom attributes from the feature.
    /// </summary>
    public void Clear();
}
