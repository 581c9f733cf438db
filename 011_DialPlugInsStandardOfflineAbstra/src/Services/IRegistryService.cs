/*
 * Declares reading a named value under a key with a given default; the result is nullable.
 */
namespace Dial.PlugIns.Standard.Offline.Abstractions.Services;

public interface IRegistryService
{
    object? GetValue(string keyName, string valueName, object defaultValue);
}
