/*
 * Wraps an OpenMcdf Storage behind ICFStorage and builds a new CFStorage or CFStream wrapper for
 * each child it lists, opens or creates. Listing is lazy, since children are opened only as the
 * sequence is enumerated. The class ID reads and writes straight through to the inner storage.
 */
using System.Diagnostics.CodeAnalysis;
using M3DToolBox.Constants;
using OpenMcdf;
using ICFStorage = M3DToolBox.Abstract.CompoundFile.ICFStorage;

namespace M3DToolBox.CompoundFile;

public class CFStorage(Storage inner) : CFItem(inner.EntryInfo), ICFStorage
{
    private readonly Storage _inner = inner;

    public Guid Clsid
    {
        get => _inner.CLSID;
        set => _inner.CLSID = value;
    }

    public override bool IsStream => false;

    public override bool IsStorage => true;

    /// <summary>
    /// A storage has no stream view, so callers check IsStream first; this getter always throws.
    /// </summary>
    public override Abstract.CompoundFile.ICFStream AsStream => throw new InvalidOperationException();

    public override Abstract.CompoundFile.ICFStorage AsStorage => this;

    public IEnumerable<Abstract.CompoundFile.ICFItem> GetItems()
    {
        // Each entry is opened by name through CreateItem while enumerating, so stream entries
        // arrive as open streams that the caller disposes.
        return _inner.EnumerateEntries().Select(CreateItem);
    }

    /// <summary>
    /// Storage items are handed over as they are, while each stream is disposed by the using
    /// declaration as soon as the action returns, so the action must finish with it before
    /// returning.
    /// </summary>
    public void VisitEntriesSafe(Action<Abstract.CompoundFile.ICFItem> action)
    {
        foreach (var item in _inner.EnumerateEntries().Select(CreateItem))
        {
            if (item.IsStorage)
            {
                action(item);
            }
            else if (item.IsStream)
            {
                using var stream = item.AsStream;
                action(stream);
            }
        }
    }

    /// <summary>
    /// Chooses a wrapper by entry type and opens the child by name; any type other than storage or
    /// stream throws ArgumentOutOfRangeException with the wrapper-incomplete message.
    /// </summary>
    private Abstract.CompoundFile.ICFItem CreateItem(EntryInfo item) =>
        item.Type switch
        {
            EntryType.Storage => new CFStorage(_inner.OpenStorage(item.Name)),
            EntryType.Stream => new CFStream(_inner.OpenStream(item.Name)),
            _ => throw new ArgumentOutOfRangeException(nameof(item)
                , ConstantValues.CFWrapperIncompleteMessage)
        };

    public Abstract.CompoundFile.ICFStorage CreateStorage(string itemName)
    {
        return new CFStorage(_inner.CreateStorage(itemName));
    }

    public Abstract.CompoundFile.ICFStream CreateStream(string itemName)
    {
        return new CFStream(_inner.CreateStream(itemName));
    }

    public Abstract.CompoundFile.ICFStream GetStream(string streamName)
    {
        return new CFStream(_inner.OpenStream(streamName));
    }

    public Abstract.CompoundFile.ICFStorage GetStorage(string storageName)
    {
        return new CFStorage(_inner.OpenStorage(storageName));
    }

    public bool TryGetStorage(string name,
        [MaybeNullWhen(false)] out Abstract.CompoundFile.ICFStorage storage)
    {
        if (_inner.TryOpenStorage(name, out var cfStorage))
        {
            storage = new CFStorage(cfStorage);
            return true;
        }

        storage = null;
        return false;
    }

    public bool TryGetStream(string name,
        [MaybeNullWhen(false)] out Abstract.CompoundFile.ICFStream stream)
    {
        if (_inner.TryOpenStream(name, out var cfStream))
        {
            stream = new CFStream(cfStream);
            return true;
        }

        stream = null;
        return false;
    }

    /// <summary>
    /// Checks ContainsEntry first, so a name that is not present is ignored rather than passed to
    /// Delete.
    /// </summary>
    public void DeleteItemSafely(string name)
    {
        if (_inner.ContainsEntry(name))
        {
            _inner.Delete(name);
        }
    }

    /// <summary>
    /// Any stops at the first entry, so a non-empty storage answers false after opening one entry
    /// only.
    /// </summary>
    public bool IsEmpty() => !_inner.EnumerateEntries().Any();
}
