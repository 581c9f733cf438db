/*
 * Adds display strings to ConfigurationSettings for one language; every added property is a
 * settable string with no checks.
 */
namespace Dial.PlugIns.Models;

/// <summary>
/// The configuration with its texts resolved for one language.
/// </summary>
public class LocalizedConfiguration : ConfigurationSettings
{
    /// <summary>
    /// Display name of the manufacturer, kept apart from ManufacturerNamePdf further down.
    /// </summary>
    public string ManufacturerDisplayName { get; set; }
    /// <summary>
    /// Group1DisplayName to Group20DisplayName give one label per numbered group.
    /// </summary>
    public string Group1DisplayName { get; set; }
    public string Group2DisplayName { get; set; }
    public string Group3DisplayName { get; set; }
    public string Group4DisplayName { get; set; }
    public string Group5DisplayName { get; set; }
    public string Group6DisplayName { get; set; }
    public string Group7DisplayName { get; set; }
    public string Group8DisplayName { get; set; }
    public string Group9DisplayName { get; set; }
    public string Group10DisplayName { get; set; }
    public string Group11DisplayName { get; set; }
    public string Group12DisplayName { get; set; }
    public string Group13DisplayName { get; set; }
    public string Group14DisplayName { get; set; }
    public string Group15DisplayName { get; set; }
    public string Group16DisplayName { get; set; }
    public string Group17DisplayName { get; set; }
    public string Group18DisplayName { get; set; }
    public string Group19DisplayName { get; set; }
    public string Group20DisplayName { get; set; }
    /// <summary>
    /// Links are kept as plain strings, and nothing here checks their form.
    /// </summary>
    public string WebsiteLink { get; set; }
    public string AboutPageLink { get; set; }
    public string ManufacturerNamePdf { get; set; }
    /// <summary>
    /// Contact details are free text, stored as given.
    /// </summary>
    public string ManufacturerAddress { get; set; }
    public string ManufacturerMail { get; set; }
    public string ManufacturerPhone { get; set; }
}
