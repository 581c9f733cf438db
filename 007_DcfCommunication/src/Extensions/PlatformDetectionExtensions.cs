/*
 * Forwards to OperatingSystem.IsWindows, giving a static check callers can use.
 */
namespace DcfCommunication.Extensions;

public static class PlatformDetectionExtensions {
    public static bool IsWindows() {
        return OperatingSystem.IsWindows();
    }
}
