namespace SearchTableWorksModel;

/// <summary>
/// The content of a catalogue's DatabaseInfo.json, e.g.
/// { "InternalName": "Indoor", "DatabaseLabel": { "0": "Indoor", "1031": "Innen" } }.
/// The search table names the catalogue it belongs to with the same InternalName.
/// </summary>
public class DatabaseInfo
{
    public string InternalName { get; set; }

    /// <summary>
    /// Display label per LCID; key 0 is the language-neutral label.
    /// </summary>
    public Dictionary<int, string> DatabaseLabel { get; set; }
}
