using M3DToolBox.Impl.Previews;

namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// Thin wrapper; Preview is internal so the descriptor classes can remove the exact stored
    /// object.
    /// </summary>
    public class PreviewDescr : IPreview
    {
        internal readonly Preview Preview;

        private PreviewDescr(Preview preview)
        {
            Preview = preview;
        }

        public static implicit operator PreviewDescr(Preview preview) => new PreviewDescr(preview);
    }
}
