/*
 * Interface that reports the platform the current process runs on.
 */
namespace Dial.PhotometryExport.Import.Structure.Abstractions.System;

internal interface IEnvironmentProvider
{
    PlatformID GetCurrentPlatformId();
}
