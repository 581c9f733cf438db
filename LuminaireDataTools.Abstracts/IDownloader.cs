/*
 * Fetches the resource at a URI and returns its contents as bytes.
 */
namespace LuminaireDataTools.Abstracts;

public interface IDownloader
{
    byte[] Download(string uri);
}
