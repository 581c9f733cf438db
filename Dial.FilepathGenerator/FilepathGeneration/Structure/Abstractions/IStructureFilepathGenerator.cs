using Structure;

namespace Dial.FilepathGenerator.FilepathGeneration.Structure.Abstractions;

/// <summary>
/// The path, without extension, of an exported photometry file of an article's lamp option or of
/// a module channel, in the language lcid. False when no path can be made; then filePath is not
/// changed (the channel overload) or empty.
/// </summary>
public interface IStructureFilepathGenerator
{
    bool TryGetFilepath(string pattern, Article article, LampData lampData, string folderPath, out string filePath, int lcid);

    bool TryGetFilepath(string pattern, Article article, Channel channel, string folderPath, ref string filePath, int lcid);
}
