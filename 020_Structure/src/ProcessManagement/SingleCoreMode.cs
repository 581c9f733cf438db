using System;

namespace Structure.ProcessManagement;

/// <summary>
/// Pins the process to one core for the lifetime of the scope; disposing restores the mode that
/// was set before.
/// </summary>
public sealed class SingleCoreMode : IDisposable
{
    private readonly bool _previousMode;

    public SingleCoreMode()
    {
        _previousMode = ProcessorControls.IsSingleCoreMode;
        ProcessorControls.IsSingleCoreMode = true;
    }

    public void Dispose()
    {
        ProcessorControls.IsSingleCoreMode = _previousMode;
    }
}
