// Stand-in for Stimulsoft.Base's StiLicense (the report engine's licence): the key a program sets
// is taken and kept, and grants nothing; this engine has no licensed feature to open.
namespace Stimulsoft.Base
{
    public static class StiLicense
    {
        public static string Key { get; set; }
    }
}
