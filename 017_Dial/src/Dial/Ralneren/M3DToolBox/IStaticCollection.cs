namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// A read-only collection handed to COM callers.
    /// </summary>
    public interface IStaticCollection
    {
        object this[object index] { get; }

        void Refresh();
    }
}
