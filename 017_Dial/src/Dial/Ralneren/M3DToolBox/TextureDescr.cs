using M3DToolBox.Abstract.Textures;
using M3DToolBox.Impl.Textures;

namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// Thin wrapper; Texture is internal so the descriptor classes can remove the exact stored
    /// object.
    /// </summary>
    public class TextureDescr : ITextureDescr
    {
        internal readonly ITexture Texture;

        private TextureDescr(ITexture texture)
        {
            Texture = texture;
        }

        public static implicit operator TextureDescr(Texture texture) => new TextureDescr(texture);
    }
}
