namespace Dial.PlugInComponents.Model;

public class Region
{
    public int Id { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// NodeIds of the articles sold in the region.
    /// </summary>
    public List<int> UsedInArticles { get; set; } = [];
}
