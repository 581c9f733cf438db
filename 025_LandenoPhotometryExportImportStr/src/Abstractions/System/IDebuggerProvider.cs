/*
 * Interface through which code asks whether a debugger is attached.
 */
namespace Dial.PhotometryExport.Import.Structure.Abstractions.System;

internal interface IDebuggerProvider
{
    bool IsDebuggerAttached();
}
