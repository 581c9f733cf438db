using System;
using System.IO;
using System.Text;
using Dial.PhotometrySuite.Core.Public;

namespace Structure.PhotometryCorrection.Implementation
{
    /// <summary>
    /// Corrects the intensity table of an absolute photometry (LDT or IES) whose integrated flux
    /// differs from its lamp flux by more than 0.5 %, as AbsPhotometryITableFixer does for the files
    /// of a database.
    /// </summary>
    public class PhotometryModifier
    {
        private const double Tolerance = 0.005;

        /// <summary>
        /// On a correction, a copy of the file with the corrected content; false, and null, for a
        /// file that needs none or cannot be read. The format follows the file name (.ies, else LDT).
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public bool TryCorrectITablesInAbsolutePhotometryFile(File photometryFile, out File modifiedPhotometryFile)
        {
            modifiedPhotometryFile = null;
            IPhotometryData data;
            try
            {
                using (var stream = new MemoryStream(photometryFile.BinaryContent))
                {
                    data = Dial.PhotometrySuite.Import.Module.CreatePhotometryParser(LorReturnMode.LumMode).Parse(stream, false, 0.05);
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (!data.IsAbsolutePhotometry || !data.ChangeLightDistribution.DoesIdOmegaDifferFromLampFlux(Tolerance))
            {
                return false;
            }

            data.ChangeLightDistribution.CorrectITableInCaseOfAbsPhotometry(Tolerance);
            bool ies = (photometryFile.FileName ?? string.Empty).EndsWith(".ies", StringComparison.OrdinalIgnoreCase);
            modifiedPhotometryFile = (File)photometryFile.Clone();
            modifiedPhotometryFile.BinaryContent = ies
                ? Dial.PhotometrySuite.Export.Module.CreateIesExport().ExportAsByteArray(data, Encoding.UTF8)
                : Dial.PhotometrySuite.Export.Module.CreateLdtExport().ExportAsByteArray(data, Encoding.UTF8);
            return true;
        }
    }
}
