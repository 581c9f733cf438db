/*
 * Keeps an ordered list of key/value attributes where setting a key replaces its earlier entry.
 * Readers get a fresh array on every read, so a list already handed out does not change when
 * attributes are set or cleared later.
 */
using Dial.Datahub.Telemetry.Abstractions.Interfaces;

namespace Dial.Datahub.Telemetry.Client
{
    /// <summary>
    /// Holds the custom attributes that the provider adds to the telemetry resource.
    /// </summary>
    public sealed class CustomAttributesProvider : ICustomAttributesProvider
    {
        private readonly List<KeyValuePair<string, object?>> _attributes = [];

        public IReadOnlyList<KeyValuePair<string, object?>> Attributes => _attributes.ToArray();

        public bool SetAttribute(string key, object? value)
        {
            // Removing before adding keeps each key at most once, and a replaced key moves to the
            // end of the list. Keys are compared with string equality, so "a" and "A" are two
            // keys. The method never fails and always returns true.
            _attributes.RemoveAll(attribute => attribute.Key == key);
            _attributes.Add(new KeyValuePair<string, object?>(key, value));

            return true;
        }

        public void Clear()
        {
            _attributes.Clear();
        }
    }
}
