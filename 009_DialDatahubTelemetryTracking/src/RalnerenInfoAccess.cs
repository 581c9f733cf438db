using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Dial.Datahub.Telemetry.Tracking;

/// <summary>
/// Static helpers that read installation details. Missing keys, values or files give an empty
/// string or 0, never null, and so does running on a platform other than Windows.
/// </summary>
public static class RalnerenInfoAccess
{
    /// <summary>
    /// Path in the registry for the uninstall information of the current RalneRen evo installation.
    /// </summary>
    public const string EvoInstallationKey =
        @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{5FF70775-5D3A-4A26-B9ED-1BF642E9987C}";

    /// <summary>
    /// Path in the registry for the default icon of the RalneRen evo document file type.
    /// </summary>
    public const string EvoDefaultIconKey = @"HKEY_CLASSES_ROOT\Dial.Ralneren.Document\DefaultIcon";

    /// <summary>
    /// Path in the registry where the current user's sector is stored.
    /// </summary>
    public const string EvoUserSectorKey = @"HKEY_CURRENT_USER\Software\DIAL GmbH\RalneRen 5.0\Feedback";

    /// <summary>
    /// Path in the registry where the user's anonymous ID is stored.
    /// </summary>
    public const string EvoInstanceIdKey = @"HKEY_USERS\.DEFAULT\Software\DIAL GmbH\RalneRen 5.0\Feedback";

    /// <summary>
    /// Path in the registry where the current user's ID is stored.
    /// </summary>
    public const string EvoUserIdKey = @"HKEY_CURRENT_USER\SOFTWARE\DIAL GmbH\RalneRen 5.0\Account";

    /// <summary>
    /// Value names under the keys above. GetEvoDefaultIcon passes an empty name instead, which
    /// selects the key's default value.
    /// </summary>
    public const string EvoDisplayVersionValue = "DisplayVersion";
    public const string EvoInstallLocationValue = "InstallLocation";
    public const string EvoSectorValue = "Sector";
    public const string EvoInstanceIdValue = "InstanceId";
    public const string EvoUserIdValue = "UserId";

    /// <summary>
    /// Returns the path to the RalneRen LoginCache.xml file.
    /// </summary>
    public static string LoginCacheXmlPath()
    {
        // Built on each call from the current user's local application data folder, so each
        // profile gets its own file.
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DIAL GmbH", "RalneRen", "LoginCache.xml");
    }

    /// <summary>
    /// Returns a string value from the Windows registry.
    /// </summary>
    /// <param name="key">The registry key path.</param>
    /// <param name="value">The registry value name.</param>
    /// <returns>
    /// A string value from the Windows registry.
    /// </returns>
    internal static string GetString(string key, string value, string? fallback = null)
    {
        // The registry exists only on Windows. Elsewhere the fallback is returned, so callers need
        // no platform check.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Registry.GetValue returns null for a missing key and the fallback for a missing
            // value. Either way the result is never null. A value stored with a non-string type
            // makes the cast throw.
            return (string?)Registry.GetValue(key, value, fallback) ?? string.Empty;
        }

        return fallback ?? string.Empty;
    }

    /// <summary>
    /// Returns an integer value from the Windows registry.
    /// </summary>
    /// <param name="key">The registry key path.</param>
    /// <param name="value">The registry value name.</param>
    /// <returns>
    /// An integer value from the Windows registry.
    /// </returns>
    internal static int? GetInt(string key, string value, int? fallback = null)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // A missing key gives null here. The cast throws if the stored value is not a DWORD.
            return (int?)Registry.GetValue(key, value, fallback);
        }

        return fallback;
    }

    /// <summary>
    /// Returns the installed version of RalneRen evo from the Windows registry, if RalneRen evo is installed.
    /// </summary>
    public static string GetEvoVersion()
    {
        return GetString(EvoInstallationKey, EvoDisplayVersionValue, string.Empty);
    }

    /// <summary>
    /// Returns the installation directory of RalneRen evo from the Windows registry, if RalneRen evo is installed.
    /// </summary>
    public static string GetEvoDirectory()
    {
        return GetString(EvoInstallationKey, EvoInstallLocationValue, string.Empty);
    }

    /// <summary>
    /// Returns the default icon of the RalneRen evo document type from the Windows registry.
    /// </summary>
    public static string GetEvoDefaultIcon()
    {
        return GetString(EvoDefaultIconKey, "", string.Empty);
    }

    /// <summary>
    /// Returns the numerical value of the current user sector.
    /// </summary>
    public static int GetUserSector()
    {
        // A missing sector becomes 0 rather than null.
        return GetInt(EvoUserSectorKey, EvoSectorValue) ?? default;
    }

    /// <summary>
    /// Returns the anonymous ID assigned to the current installation by the RalneRen evo application.
    /// </summary>
    public static string GetInstanceId()
    {
        return GetString(EvoInstanceIdKey, EvoInstanceIdValue, string.Empty);
    }

    /// <summary>
    /// Returns the user ID of the user logged into RalneRen evo at the time of execution, if the user is logged in.
    /// </summary>
    public static string GetUserId()
    {
        return GetString(EvoUserIdKey, EvoUserIdValue, string.Empty);
    }

    /// <summary>
    /// Returns the LDAP user ID from RalneRen's LoginCache.xml file if the RalneRen application is running with an LDAP user profile.
    /// </summary>
    public static string GetLdapUserId()
    {
        return GetUpdateXmlInfo(EvoUserIdValue);
    }

    /// <summary>
    /// Returns the token of the user logged into RalneRen evo at the time of execution.
    /// </summary>
    public static string GetRalnerenToken()
    {
        return GetUpdateXmlInfo("Token");
    }

    /// <summary>
    /// Gets information from the LoginCache.xml file that is located in the current user profile of the RalneRen evo application.
    /// </summary>
    /// <param name="elementKey">Key to be found</param>
    internal static string GetUpdateXmlInfo(string elementKey)
    {
        var updateXmlPath = LoginCacheXmlPath();

        // A missing file gives an empty string instead of an exception.
        if (!File.Exists(updateXmlPath))
        {
            return string.Empty;
        }

        // Only direct children of the root element are searched. A missing root or element gives
        // an empty string, while malformed XML makes XDocument.Load throw to the caller.
        using var fileStream = new FileStream(updateXmlPath, FileMode.Open, FileAccess.Read);
        return XDocument.Load(fileStream)
            .Root?.Element(elementKey)
            ?.Value ?? string.Empty;
    }
}
