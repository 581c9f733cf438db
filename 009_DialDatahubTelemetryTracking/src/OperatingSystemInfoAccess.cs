using System;
using System.ComponentModel;

namespace Dial.Datahub.Telemetry.Tracking;

/// <summary>
/// Maps the running platform to UserOperatingSystem. Any version not matched below throws
/// InvalidEnumArgumentException, so None is never returned.
/// </summary>
public static class OperatingSystemInfoAccess
{
    /// <summary>
    /// Returns the numerical representation of the Windows operating system.
    /// (e.g. 6 for Windows 10).
    /// </summary>
    /// <returns>
    /// The int representation of the Windows operating system.
    /// </returns>
    public static UserOperatingSystem GetUserOperatingSystem()
    {
        if (OperatingSystem.IsLinux())
        {
            return UserOperatingSystem.Linux;
        }

        if (OperatingSystem.IsAndroid())
        {
            return UserOperatingSystem.Android;
        }

        if (OperatingSystem.IsIOS())
        {
            return UserOperatingSystem.IOS;
        }

        // Read only after the non-Windows platforms have been ruled out, so their version numbers
        // are never mapped to a Windows release.
        var operatingSystem = Environment.OSVersion.Version;

        // Windows 11 reports as Windows 10 with a build number of 22000 or higher.
        if (operatingSystem.Major == 10)
        {
            // For example, 10.0.19045 gives Windows10 and 10.0.22631 gives Windows11.
            return operatingSystem.Build < 22000
                ? UserOperatingSystem.Windows10
                : UserOperatingSystem.Windows11;
        }

        // Only 6.1 (Windows7) and 6.2 (Windows8) are accepted. Other 6.x versions such as 6.3
        // throw.
        if (
            operatingSystem is { Major: 6 } &&
            operatingSystem.Minor is 1 or 2
        )
        {
            return operatingSystem.Minor switch
            {
                1 => UserOperatingSystem.Windows7,
                2 => UserOperatingSystem.Windows8,
                _ => throw new InvalidEnumArgumentException(
                    $"Unknown Windows Version: {operatingSystem}")
            };
        }

        throw new InvalidEnumArgumentException(
            $"Unknown Windows Version: {operatingSystem}");
    }
}
