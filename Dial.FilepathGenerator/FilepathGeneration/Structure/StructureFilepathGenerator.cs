using Dial.FilepathGenerator.FilepathGeneration.Structure.Abstractions;
using Structure;

namespace Dial.FilepathGenerator.FilepathGeneration.Structure;

/// <summary>
/// The file name is the pattern with its placeholders replaced: {ArticleNumber}, {ArticleName},
/// {Manufacturer}, {LampNumber} and {LampName} (the lamp of the option or of the channel). An empty
/// pattern means "{ArticleNumber}_{LampName}". Characters a file name cannot hold become '_', and
/// leading or trailing blanks and '_' are dropped, so "DL-100_" becomes "DL-100". A name that
/// comes out empty, or no folder, gives no path.
/// </summary>
public class StructureFilepathGenerator : IStructureFilepathGenerator
{
    private const string DefaultPattern = "{ArticleNumber}_{LampName}";

    public bool TryGetFilepath(string pattern, Article article, LampData lampData, string folderPath, out string filePath, int lcid)
    {
        filePath = string.Empty;
        return TryGetFilepath(pattern, article, lampData.Lamp, folderPath, ref filePath, lcid);
    }

    public bool TryGetFilepath(string pattern, Article article, Channel channel, string folderPath, ref string filePath, int lcid)
    {
        return TryGetFilepath(pattern, article, channel.Lamp, folderPath, ref filePath, lcid);
    }

    private static bool TryGetFilepath(string pattern, Article article, LampGeometry lamp, string folderPath, ref string filePath, int lcid)
    {
        if (string.IsNullOrWhiteSpace(folderPath))
        {
            return false;
        }

        var fileName = (string.IsNullOrWhiteSpace(pattern) ? DefaultPattern : pattern)
            .Replace("{ArticleNumber}", article.GetNumber(lcid))
            .Replace("{ArticleName}", article.GetName(lcid))
            .Replace("{Manufacturer}", article.Manufacturer)
            .Replace("{LampNumber}", lamp?.GetNumber(lcid))
            .Replace("{LampName}", lamp?.GetName(lcid));
        fileName = new string(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim(' ', '_');
        if (fileName.Length == 0)
        {
            return false;
        }

        filePath = Path.Combine(folderPath, fileName);
        return true;
    }
}
