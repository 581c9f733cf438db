/*
 * Returns the current operating system platform ID, which selects the log folder or rejects
 * unsupported platforms.
 */
using Dial.PhotometryExport.Import.Structure.Abstractions.System;

namespace Dial.PhotometryExport.Import.Structure.System;

internal class EnvironmentProvider : IEnvironmentProvider
{
    public PlatformID GetCurrentPlatformId()
    {
        return Environment.OSVersion.Platform;
    }
}
