/*
 * Operating-system categories with fixed values; None is 0, the default.
 */
namespace Dial.Datahub.Telemetry.Tracking;

public enum UserOperatingSystem
{
    None = 0,
    Linux = 1,
    Android = 2,
    IOS = 3,
    Windows7 = 4,
    Windows8 = 5,
    Windows10 = 6,
    Windows11 = 7,
}
