/*
 * Declares a container of IM3dDescr items that loads from a path or bytes and saves to a path,
 * array or storage.
 */
using M3DToolBox.Abstract.CompoundFile;

namespace M3DToolBox.Abstract;

public interface IM4dDescr : ICompoundBase
{
    string FileName { get; set; }

    IList<IM3dDescr> DataItems { get; set; }

    void LoadFile(string fileName);

    void LoadFile(byte[] data);

    void SaveFile(string fileName);

    byte[] SaveToArray();

    void SerializeData(ICFStorage root);
}
