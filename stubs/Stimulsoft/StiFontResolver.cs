// Stand-in for the report engine's font lookup: a family that is installed is used; one that is
// not (e.g. Arial on Linux) is drawn in the family fontconfig substitutes for it, as the system's
// own text drawing would.
using System.Diagnostics;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;

namespace Stimulsoft.Report
{
    internal class StiFontResolver : FontResolver
    {
        public StiFontResolver()
        {
            NullIfFontNotFound = true;
        }

        public override FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return base.ResolveTypeface(familyName, isBold, isItalic)
                ?? base.ResolveTypeface(Substitute(familyName), isBold, isItalic);
        }

        private static string Substitute(string familyName)
        {
            var start = new ProcessStartInfo("fc-match", $"-f \"%{{family[0]}}\" \"{familyName}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            using (var process = Process.Start(start))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }
    }
}
