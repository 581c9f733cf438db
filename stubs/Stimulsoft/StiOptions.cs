// Stand-in for Stimulsoft.Report's StiOptions (the report engine's global options). Only the
// option 004 sets; this engine calls no Windows library whatever it says.
namespace Stimulsoft.Report
{
    public static class StiOptions
    {
        public static class Export
        {
            public static class Pdf
            {
                public static bool AllowInvokeWindowsLibraries { get; set; }
            }
        }
    }
}
