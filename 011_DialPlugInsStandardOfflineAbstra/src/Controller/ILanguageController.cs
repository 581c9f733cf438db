/*
 * Carries one mutable integer language id, which database access initialization receives.
 */
namespace Dial.PlugIns.Standard.Offline.Abstractions.Controller
{
    public class ILanguageController
    {
        public int LanguageId { get; set; }

    }
}
