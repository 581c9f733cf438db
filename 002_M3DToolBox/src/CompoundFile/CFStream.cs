/*
 * Wraps an OpenMcdf CfbStream as an ICFStream and exposes that same object as BaseStream for
 * reading and writing. Disposing the wrapper, synchronously or asynchronously, disposes that
 * stream, which closes BaseStream too.
 */
using ICFStream = M3DToolBox.Abstract.CompoundFile.ICFStream;

namespace M3DToolBox.CompoundFile;

public sealed class CFStream : CFItem, ICFStream
{
    private readonly OpenMcdf.CfbStream _inner;

    public Stream BaseStream { get; }

    public override bool IsStream => true;

    public override bool IsStorage => false;

    public override Abstract.CompoundFile.ICFStream AsStream => this;

    public override Abstract.CompoundFile.ICFStorage AsStorage => throw new InvalidOperationException();

    public CFStream(OpenMcdf.CfbStream inner) : base(inner.EntryInfo)
    {
        BaseStream = _inner = inner;
    }

    public void Dispose() => _inner.Dispose();

    public async ValueTask DisposeAsync() => await ((Stream)_inner).DisposeAsync().ConfigureAwait(false);
}
