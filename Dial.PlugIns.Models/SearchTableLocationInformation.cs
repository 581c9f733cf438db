namespace Dial.PlugIns.Models;

/// <summary>
/// Where a catalogue's search table lies; the catalogue file Catalogue.dxb sits next to it.
/// </summary>
public class SearchTableLocationInformation
{
    public string DatabaseInternalName { get; set; }
    public string DatabaseLabel { get; set; }
    public string SearchTablePath { get; set; }
}
