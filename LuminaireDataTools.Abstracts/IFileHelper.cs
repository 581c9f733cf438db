/*
 * File checks and conversions; the Try methods return success as a bool and their result through
 * an out parameter.
 */
namespace LuminaireDataTools.Abstracts;

public interface IFileHelper
{
    bool TryDelete(string file);
    bool Exists(string file);
    FileType GetFileType(string file);
    FileType GetFileType(byte[] data);
    bool TryGetUrl(string path, out string url);
    bool TryGetLocalPath(string path, out string localPath);
    bool TryToSaveTemporary(byte[] bytes, out string savedAt);
}
