/*
 * Plain class carrying a settable language id for database-access initialization.
 */
namespace Dial.PlugIns.Standard.Offline.Abstractions.Controller;

public class ILanguageController
{
    public int LanguageId { get; set; }
}
