/*
 * Interface for creating folders and reading a path's directory name.
 */
namespace Dial.PhotometryExport.Import.Structure.Abstractions.System;

internal interface IDirectoryProvider
{
    void CreateDirectory(string path);

    string GetDirectoryNameThrows(string path);
}
