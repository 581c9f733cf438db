/*
 * Declares a storage node of a compound file, a container with a settable class ID that can list,
 * visit, create, open, probe and delete child storages and streams by name. The Try methods report
 * absence with false and a possibly null out value.
 */
using System.Diagnostics.CodeAnalysis;

namespace M3DToolBox.Abstract.CompoundFile;

public interface ICFStorage : ICFItem
{
    new Guid Clsid { get; set; }

    bool IsEmpty();

    IEnumerable<ICFItem> GetItems();

    void VisitEntriesSafe(Action<ICFItem> action);

    ICFStorage CreateStorage(string itemName);

    ICFStream CreateStream(string itemName);

    ICFStream GetStream(string streamName);

    ICFStorage GetStorage(string storageName);

    bool TryGetStorage(string name, [MaybeNullWhen(false)] out ICFStorage storage);

    bool TryGetStream(string name, [MaybeNullWhen(false)] out ICFStream stream);

    void DeleteItemSafely(string name);
}
