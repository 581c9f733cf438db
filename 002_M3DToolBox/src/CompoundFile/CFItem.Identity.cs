namespace M3DToolBox.CompoundFile;

public abstract partial class CFItem
{
    /// <summary>
    /// The entry's name and class id as they were when the wrapper was opened.
    /// </summary>
    public string Name => _inner.Name;

    public Guid Clsid => _inner.CLSID;
}
