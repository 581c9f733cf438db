/*
 * Reads a named value under a registry key, given a default.
 */
namespace Dial.PlugIns.Standard.Offline.Abstractions.Services;

public interface IRegistryService
{
    object? GetValue(string keyName, string valueName, object defaultValue);
}
