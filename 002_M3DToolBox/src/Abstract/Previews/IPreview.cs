/*
 * Declares a preview picture with its byte size and owner, read and written in binary and moved to
 * or from files.
 */
namespace M3DToolBox.Abstract.Previews;

public interface IPreview
{
    IPreviewsBase Parent { get; set; }

    int Size { get; set; }

    byte[] Picture { get; set; }

    void Read(BinaryReader reader, int size, IPreviewsBase parent);

    void Write(BinaryWriter writer);

    void ImportFile(string filename);

    void ExportFile(string filename);
}
