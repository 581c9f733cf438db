namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// A collection handed to COM callers that they may add to and remove from.
    /// </summary>
    public interface IDynamicCollection : IStaticCollection
    {
        void Append(object value);

        void DeleteByIndex(int index);

        void DeleteByObject(object value);
    }
}
