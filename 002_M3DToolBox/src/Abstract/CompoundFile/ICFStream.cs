/*
 * Declares a compound-file stream item that exposes a disposable .NET stream.
 */
namespace M3DToolBox.Abstract.CompoundFile;

public interface ICFStream : ICFItem, IDisposable, IAsyncDisposable
{
    Stream BaseStream { get; }
}
