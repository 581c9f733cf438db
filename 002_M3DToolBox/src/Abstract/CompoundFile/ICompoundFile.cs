/*
 * Declares a disposable compound file with a root storage and save.
 */
namespace M3DToolBox.Abstract.CompoundFile;

public interface ICompoundFile : IDisposable
{
    ICFStorage RootStorage { get; }

    void Save();
}
