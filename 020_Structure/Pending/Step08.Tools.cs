// Pending until step 8 (database structure update): the tool options (ToolSettingsAccess, this
// program's own) and the licence tool (ToolLicense, whose stand-in always refuses) are written
// there. DatabaseStructureUpdater and ArticleRepository.GetManufacturerName name them; each
// member says so when called. Step 8 deletes this file.
using System;

namespace Structure
{
    internal static class ToolSettingsAccess
    {
        public static object GetOption(string key) => throw new NotSupportedException("The tool options come in step 8.");
    }

    internal static class ToolLicense
    {
        public static string GetLicensee(string licenseKey) => throw new NotSupportedException("The licence tool's stand-in comes in step 8.");
    }
}
