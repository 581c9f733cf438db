/*
 * Reports whether a debugger is attached, which decides between console and file logging.
 */
using System.Diagnostics;
using Dial.PhotometryExport.Import.Structure.Abstractions.System;

namespace Dial.PhotometryExport.Import.Structure.System;

internal class DebuggerProvider : IDebuggerProvider
{
    public bool IsDebuggerAttached()
    {
        return Debugger.IsAttached;
    }
}
