/*
 * Declares what every compound-file item exposes: name, class ID and typed views.
 */
namespace M3DToolBox.Abstract.CompoundFile;

public interface ICFItem
{
    string Name { get; }

    Guid Clsid { get; }

    bool IsStream { get; }

    bool IsStorage { get; }

    ICFStream AsStream { get; }

    ICFStorage AsStorage { get; }
}
