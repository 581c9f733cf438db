namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// A texture of a model, handed to COM callers in TextureDescrs.
    /// </summary>
    public interface ITextureDescr
    {
    }
}
