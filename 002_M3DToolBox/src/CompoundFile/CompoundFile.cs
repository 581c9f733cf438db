/*
 * Opens or creates an OpenMcdf root storage and exposes it as an ICFStorage. Files it creates use
 * transacted mode, so changes reach the file or stream when Save commits them, while opened ones
 * use no mode flags. OpenFile reads the whole file into a MemoryStream first, so the file on disk
 * is not held open. Dispose releases the root storage.
 */
using OpenMcdf;
using ICompoundFile = M3DToolBox.Abstract.CompoundFile.ICompoundFile;

namespace M3DToolBox.CompoundFile;

public sealed class CompoundFile : ICompoundFile
{
    private readonly RootStorage _inner;

    public Abstract.CompoundFile.ICFStorage RootStorage { get; }

    internal CompoundFile(RootStorage rootStorage)
    {
        _inner = rootStorage;
        RootStorage = new CFStorage(_inner);
    }

    public static CompoundFile Create(Stream stream, OpenMcdf.Version cfsVersion)
    {
        var rootStorage = OpenMcdf.RootStorage.Create(stream, cfsVersion, StorageModeFlags.Transacted);
        return new CompoundFile(rootStorage);
    }

    public static CompoundFile Create(string filename, OpenMcdf.Version cfsVersion)
    {
        var rootStorage = OpenMcdf.RootStorage.Create(filename, cfsVersion, StorageModeFlags.Transacted);
        return new CompoundFile(rootStorage);
    }

    public static CompoundFile OpenFile(string fileName) => OpenStream(new MemoryStream(File.ReadAllBytes(fileName)));

    public static CompoundFile OpenStream(Stream stream)
    {
        var rootStorage = OpenMcdf.RootStorage.Open(stream, StorageModeFlags.None);
        return new CompoundFile(rootStorage);
    }

    public void Save() => _inner.Commit();

    public void Dispose() => _inner.Dispose();
}
