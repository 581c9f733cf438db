namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// A preview picture of a model, handed to COM callers in Previews.
    /// </summary>
    public interface IPreview
    {
    }
}
