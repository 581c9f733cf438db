/*
 * The platforms OperatingSystemInfoAccess reports; it never returns None, which is zero.
 */
namespace Landeno.Datahub.Telemetry.Tracking;

public enum UserOperatingSystem
{
    None = 0,
    Linux,
    Android,
    IOS,
    Windows7,
    Windows8,
    Windows10,
    Windows11
}
