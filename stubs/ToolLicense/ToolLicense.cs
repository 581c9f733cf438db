// Stand-in for the licence tool's ToolLicense (ArticleRepository.GetManufacturerName asks it for
// the licensee of the tools' licence key). No licence can be checked here: it always refuses, for
// every key, and names no licensee.
namespace Dial
{
    public static class ToolLicense
    {
        public static string GetLicensee(string licenseKey)
        {
            return null;
        }
    }
}
