using System.IO.Abstractions;

namespace Dial.PlugIns.Backend.PathFinding;

/// <summary>
/// Lists the catalogue folders under a root folder.
/// </summary>
public interface IDataDirectoryLocator
{
    IEnumerable<IDirectoryInfo> GetDirectories(string rootPath);
}
