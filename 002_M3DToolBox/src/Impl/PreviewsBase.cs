/*
 * Loads and saves a list of previews kept in a Previews storage, one stream per preview, each
 * named by the preview's size written as a decimal number.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.CompoundFile;
using M3DToolBox.Abstract.Previews;
using M3DToolBox.Impl.Previews;

namespace M3DToolBox.Impl
{
    public abstract class PreviewsBase : IPreviewsBase
    {
        public IList<IPreview> Previews { get; set; } = new List<IPreview>();

        internal void LoadPreviewsStorage(ICFStorage root)
        {
            // Sub-storages are skipped; a stream name that is not an integer makes int.Parse throw
            // FormatException.
            root.VisitEntriesSafe(cfItem =>
            {
                if (!cfItem.IsStream)
                    return;
                var preview = new Preview(this);

                using var reader = new BinaryReader(cfItem.AsStream.BaseStream);
                preview.Read(reader, int.Parse(cfItem.Name), this);

                Previews.Add(preview);
            });
        }

        internal void SavePreviews(ICFStorage root)
        {
            // Any existing Previews entry is removed first, and no storage is created when the
            // list is empty.
            root.DeleteItemSafely("Previews");
            if (Previews.Count == 0)
                return;

            ICFStorage newStorage = root.CreateStorage("Previews");

            for (int i = 0; i < Previews.Count; i++)
                SavePreview(newStorage, i);
        }

        private void SavePreview(ICFStorage root, int index)
        {
            var preview = Previews[index];
            // Previews without a picture are not written, so they are missing after a reload.
            if (preview.Picture == null)
                return;
            using ICFStream stream = root.CreateStream(preview.Size.ToString(CultureInfo.InvariantCulture));
            using var writer = new BinaryWriter(stream.BaseStream);
            preview.Write(writer);
        }
    }
}
