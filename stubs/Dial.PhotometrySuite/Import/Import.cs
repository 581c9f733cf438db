// Stand-in for the Dial.PhotometrySuite library's import module: the photometry parser (EULUMDAT
// and IES), the file-type detector (by extension and by content) and the parser's exceptions.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Dial.PhotometrySuite.Core;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.ErrorHandling.Public;
using Dial.PhotometrySuite.FileUtilities;
using Dial.PhotometrySuite.Import.Factory.Internal;
using Dial.PhotometrySuite.Import.Public;

namespace Dial.PhotometrySuite.Import
{
    public static class Module
    {
        public static IPhotometryParser CreatePhotometryParser(LorReturnMode lorReturnMode = LorReturnMode.LorAlways)
            => new PhotometryParser(lorReturnMode);

        public static IPhotometryFileTypeDetector CreateFileTypeDetector() => new PhotometryFileTypeDetector();
    }

    /// <summary>A photometry file could not be read; the cause, where there is one, is the inner exception.</summary>
    public class ParserException : PhotometrySuiteException
    {
        public ParserException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The luminaire flux of a read file is zero while the parser does not allow that.</summary>
    public class LuminaireFluxIsZeroException : PhotometrySuiteException
    {
        public LuminaireFluxIsZeroException(string message)
            : base(message)
        {
        }
    }
}

namespace Dial.PhotometrySuite.Import.Public
{
    public enum PhotometryFileType
    {
        None,
        Eulumdat,
        Eulumdat2,
        Ies,
        CIBSE,
        Ltli,
    }

    public interface IPhotometryParser
    {
        /// <summary>Whether a file whose luminaire flux is zero is accepted (default: not).</summary>
        void AllowLuminousFluxZero(bool allow);

        /// <summary>
        /// Reads an EULUMDAT or IES file from the stream's position. With crossValidation, the light
        /// output ratio an EULUMDAT file states must match the one integrated from its intensities
        /// within threshold (a fraction). Throws <see cref="ParserException"/> for anything unreadable.
        /// </summary>
        IPhotometryData Parse(Stream stream, bool crossValidation, double threshold);
    }

    /// <summary>Recognises the formats the parser reads: EULUMDAT (.ldt) and IES (.ies).</summary>
    public interface IPhotometryFileTypeDetector
    {
        PhotometryFileType GetPhotometryTypeByExtension(string file);

        /// <summary>Looks at the content from the stream's position and puts the position back.</summary>
        PhotometryFileType GetPhotometryTypeByContent(Stream stream);
    }
}

namespace Dial.PhotometrySuite.Import.Factory.Internal
{
    public sealed class PhotometryParser : IPhotometryParser
    {
        private readonly LorReturnMode _lorReturnMode;
        private bool _allowLuminousFluxZero;

        internal PhotometryParser(LorReturnMode lorReturnMode) => _lorReturnMode = lorReturnMode;

        public void AllowLuminousFluxZero(bool allow) => _allowLuminousFluxZero = allow;

        public IPhotometryData Parse(Stream stream, bool crossValidation, double threshold)
        {
            string text;
            try
            {
                text = Text.Read(stream);
            }
            catch (Exception e)
            {
                throw new ParserException("The photometry stream could not be read.", e);
            }

            PhotometryData data;
            bool ies = PhotometryFileTypeDetector.ByContent(text) == PhotometryFileType.Ies;
            try
            {
                data = ies ? IesFile.Read(text, _lorReturnMode) : LdtFile.Read(text, _lorReturnMode);
            }
            catch (ParserException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ParserException("The photometry file is not valid: " + e.Message, e);
            }

            var flux = data.Calculations.IntegratedFluxes.Sum;
            if (!_allowLuminousFluxZero && !(flux > 0))
            {
                throw new ParserException("The luminaire flux is zero.", new LuminaireFluxIsZeroException("The luminaire flux is zero."));
            }

            if (crossValidation && !double.IsNaN(data.StatedLor))
            {
                var lampFlux = data.Distribution.Flux * data.Distribution.ConversionFactor;
                var lor = lampFlux > 0 ? flux / lampFlux * 100 : 0;
                if (Math.Abs(lor - data.StatedLor) > threshold * Math.Abs(data.StatedLor))
                {
                    throw new ParserException($"The stated light output ratio {data.StatedLor} % differs from the integrated {lor:0.##} %.");
                }
            }

            return data;
        }
    }

    public sealed class PhotometryFileTypeDetector : IPhotometryFileTypeDetector
    {
        internal PhotometryFileTypeDetector()
        {
        }

        public PhotometryFileType GetPhotometryTypeByExtension(string file)
        {
            switch (Path.GetExtension(file ?? string.Empty).ToLowerInvariant())
            {
                case ".ldt": return PhotometryFileType.Eulumdat;
                case ".ies": return PhotometryFileType.Ies;
                default: return PhotometryFileType.None;
            }
        }

        public PhotometryFileType GetPhotometryTypeByContent(Stream stream)
        {
            long start = stream.CanSeek ? stream.Position : 0;
            try
            {
                return ByContent(Text.Read(stream));
            }
            catch (IOException)
            {
                return PhotometryFileType.None;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = start;
                }
            }
        }

        /// <summary>
        /// IES: a first line starting with IESNA, or a TILT= line. EULUMDAT: lines 2 to 7 hold the
        /// type and symmetry indicators, the C-plane and intensity counts and their distances.
        /// </summary>
        internal static PhotometryFileType ByContent(string text)
        {
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            if (lines[0].TrimStart().StartsWith("IESNA", StringComparison.OrdinalIgnoreCase)
                || lines.Any(l => l.TrimStart().StartsWith("TILT=", StringComparison.OrdinalIgnoreCase)))
            {
                return PhotometryFileType.Ies;
            }

            if (lines.Length > 7
                && IsWhole(lines[1], 0, 3) && IsWhole(lines[2], 0, 4) && IsWhole(lines[3], 1, 3600)
                && IsNumber(lines[4]) && IsWhole(lines[5], 1, 3600) && IsNumber(lines[6]))
            {
                return PhotometryFileType.Eulumdat;
            }

            return PhotometryFileType.None;
        }

        private static bool IsNumber(string line) => double.TryParse(line.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _);

        private static bool IsWhole(string line, int min, int max)
            => int.TryParse(line.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var value) && value >= min && value <= max;
    }

    /// <summary>File text: UTF-8 when the bytes are valid UTF-8, else Latin-1 (as older files are).</summary>
    internal static class Text
    {
        internal static string Read(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var bytes = buffer.ToArray();
            try
            {
                return new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
            }
            catch (DecoderFallbackException)
            {
                return Encoding.GetEncoding(28591).GetString(bytes);
            }
        }
    }
}
