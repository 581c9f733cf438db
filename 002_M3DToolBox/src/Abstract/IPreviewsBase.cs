/*
 * Exposes a settable list of previews for an object that carries them.
 */
using M3DToolBox.Abstract.Previews;

namespace M3DToolBox.Abstract;

public interface IPreviewsBase
{
    IList<IPreview> Previews { get; set; }
}
