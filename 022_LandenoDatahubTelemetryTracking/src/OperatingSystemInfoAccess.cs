/*
 * Maps the running platform to a UserOperatingSystem value. Linux, Android and iOS are checked
 * first, and any other platform is classified as Windows from Environment.OSVersion. Major version
 * 10 splits on build 22000, major version 6 is split by its minor number, and every other version
 * throws InvalidEnumArgumentException.
 */
using System.ComponentModel;

namespace Landeno.Datahub.Telemetry.Tracking;

public static class OperatingSystemInfoAccess
{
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

        Version version = Environment.OSVersion.Version;
        // For example, 10.0.19045 gives Windows10, 10.0.22631 gives Windows11, 6.1 gives Windows7,
        // and 6.2 or 6.3 gives Windows8.
        return version.Major switch
        {
            10 => version.Build < 22000 ? UserOperatingSystem.Windows10 : UserOperatingSystem.Windows11,
            6 => version.Minor switch
            {
                1 => UserOperatingSystem.Windows7,
                2 or 3 => UserOperatingSystem.Windows8,
                _ => throw new InvalidEnumArgumentException($"Unknown Windows Version: {version}"),
            },
            _ => throw new InvalidEnumArgumentException($"Unknown Windows Version: {version}"),
        };
    }
}
