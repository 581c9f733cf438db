/*
 * Serves as the base of the OpenMcdf entry wrappers: it keeps the wrapped entry's info and leaves
 * the stream-or-storage kind and the typed views to subclasses.
 */
using OpenMcdf;
using ICFItem = M3DToolBox.Abstract.CompoundFile.ICFItem;
using ICFStorage = M3DToolBox.Abstract.CompoundFile.ICFStorage;
using ICFStream = M3DToolBox.Abstract.CompoundFile.ICFStream;

namespace M3DToolBox.CompoundFile;

public abstract partial class CFItem(EntryInfo inner) : ICFItem
{
    private readonly EntryInfo _inner = inner;

    public abstract bool IsStream { get; }

    public abstract bool IsStorage { get; }

    public abstract ICFStream AsStream { get; }

    public abstract ICFStorage AsStorage { get; }
}
