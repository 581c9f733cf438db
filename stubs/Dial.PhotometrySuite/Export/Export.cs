// Stand-in for the Dial.PhotometrySuite library's export module: photometry data written as an
// EULUMDAT (LDT) or IES (LM-63-2002) file.
using System.Text;
using Dial.PhotometrySuite.Core;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Export.Interface.ExportFacility;
using Dial.PhotometrySuite.Export.Public;
using Dial.PhotometrySuite.FileUtilities;

namespace Dial.PhotometrySuite.Export
{
    public static class Module
    {
        public static ILdtExport CreateLdtExport() => new LdtExport();

        public static IIesExport CreateIesExport() => new IesExport();
    }

    internal sealed class LdtExport : ILdtExport
    {
        public byte[] ExportAsByteArray(IPhotometryData photometryData, Encoding encoding)
            => encoding.GetBytes(LdtFile.Write((PhotometryData)photometryData));
    }

    internal sealed class IesExport : IIesExport
    {
        public byte[] ExportAsByteArray(IPhotometryData photometryData, Encoding encoding)
            => encoding.GetBytes(IesFile.Write((PhotometryData)photometryData));
    }
}

namespace Dial.PhotometrySuite.Export.Interface.ExportFacility
{
    public interface IExportFacility
    {
        /// <summary>The file's text in the given encoding (no byte order mark).</summary>
        byte[] ExportAsByteArray(IPhotometryData photometryData, Encoding encoding);
    }
}

namespace Dial.PhotometrySuite.Export.Public
{
    public interface ILdtExport : IExportFacility
    {
    }

    public interface IIesExport : IExportFacility
    {
    }
}
