namespace Dial.PlugIns.Models.Exceptions;

/// <summary>
/// A mandatory configuration field is missing; the message is the field's name.
/// </summary>
public class ConfigurationFieldMissingException : Exception
{
    public ConfigurationFieldMissingException(string message) : base(message)
    {
    }
}
