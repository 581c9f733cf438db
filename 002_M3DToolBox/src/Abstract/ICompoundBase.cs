/*
 * Adds string attributes and a version query to an object with previews.
 */
namespace M3DToolBox.Abstract;

public interface ICompoundBase : IPreviewsBase
{
    Dictionary<string, string> Attributes { get; set; }

    int GetVersion();
}
