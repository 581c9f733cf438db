using System.Diagnostics;
using Landeno.PhotometryExport.Import.Structure.Abstractions.System;

namespace Landeno.PhotometryExport.Import.Structure.System;

internal class DebuggerProvider : IDebuggerProvider
{
    /// <summary>
    /// Wrapped so logger selection can be tested without a debugger.
    /// </summary>
    public bool IsDebuggerAttached()
    {
        return Debugger.IsAttached;
    }
}
