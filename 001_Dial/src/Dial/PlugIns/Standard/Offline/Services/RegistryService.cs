/*
 * Forwards registry reads to Registry.GetValue through IRegistryService, so callers can be tested
 * without touching the real registry.
 */
using Dial.PlugIns.Standard.Offline.Abstractions.Services;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace Dial.PlugIns.Standard.Offline.Services
{
    [ExcludeFromCodeCoverage]
    public class RegistryService : IRegistryService
    {
        public object? GetValue(string keyName, string valueName, object defaultValue)
        {
            return Registry.GetValue(keyName, valueName, defaultValue);
        }
    }
}
