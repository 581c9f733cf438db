namespace Dial.Datahub.Telemetry.Abstractions.Interfaces;

/// <summary>
/// Attributes is read-only; changes go only through SetAttribute and Clear.
/// </summary>
public interface ICustomAttributesProvider
{
    IReadOnlyList<KeyValuePair<string, object?>> Attributes { get; }

    /// <summary>
    /// Adds or replaces a custom attribute.
    /// </summary>
    bool SetAttribute(string key, object? value);

    /// <summary>
    /// Clears all attributes.
    /// </summary>
    void Clear();
}
