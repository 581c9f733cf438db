/*
 * Adds the per-language texts to the settings it inherits: the manufacturer's display name, the
 * group names, the links, and the manufacturer's PDF name and contact details. Each property is
 * initialized with its own dictionary, so filling one map leaves the others unchanged.
 */
namespace Dial.PlugIns.Models;

/// <summary>
/// The catalogue configuration as read from its JSON file. Texts are maps from LCID to text; the
/// key 0 holds the language-neutral text. Every map starts empty, so a map the file leaves out
/// resolves to no text.
/// </summary>
public class RawConfiguration : ConfigurationSettings
{
    public Dictionary<int, string> ManufacturerDisplayName { get; set; } = [];
    /// <summary>
    /// Twenty maps of the same shape follow, Group1Names to Group20Names, each holding one group's
    /// name per LCID.
    /// </summary>
    public Dictionary<int, string> Group1Names { get; set; } = [];
    public Dictionary<int, string> Group2Names { get; set; } = [];
    public Dictionary<int, string> Group3Names { get; set; } = [];
    public Dictionary<int, string> Group4Names { get; set; } = [];
    public Dictionary<int, string> Group5Names { get; set; } = [];
    public Dictionary<int, string> Group6Names { get; set; } = [];
    public Dictionary<int, string> Group7Names { get; set; } = [];
    public Dictionary<int, string> Group8Names { get; set; } = [];
    public Dictionary<int, string> Group9Names { get; set; } = [];
    public Dictionary<int, string> Group10Names { get; set; } = [];
    public Dictionary<int, string> Group11Names { get; set; } = [];
    public Dictionary<int, string> Group12Names { get; set; } = [];
    public Dictionary<int, string> Group13Names { get; set; } = [];
    public Dictionary<int, string> Group14Names { get; set; } = [];
    public Dictionary<int, string> Group15Names { get; set; } = [];
    public Dictionary<int, string> Group16Names { get; set; } = [];
    public Dictionary<int, string> Group17Names { get; set; } = [];
    public Dictionary<int, string> Group18Names { get; set; } = [];
    public Dictionary<int, string> Group19Names { get; set; } = [];
    public Dictionary<int, string> Group20Names { get; set; } = [];
    /// <summary>
    /// Links are kept per LCID like the texts, so each language can point to its own page.
    /// </summary>
    public Dictionary<int, string> WebsiteLinks { get; set; } = [];
    public Dictionary<int, string> AboutPageLinks { get; set; } = [];
    /// <summary>
    /// Separate from ManufacturerDisplayName, so the two names may differ within one language.
    /// </summary>
    public Dictionary<int, string> ManufacturerNamePdf { get; set; } = [];
    public Dictionary<int, string> ManufacturerAddress { get; set; } = [];
    public Dictionary<int, string> ManufacturerMail { get; set; } = [];
    public Dictionary<int, string> ManufacturerPhone { get; set; } = [];
}
