/*
 * Holds one geometry file as raw bytes, detects its format from leading magic bytes, and exposes
 * parsed forms: a HuddleGeometry for huddle data, or lazily decoded text for SAT data.
 * SetModelFile, SetHuddleGeometry and Read all funnel into detection followed by Parse. Write
 * sends the bytes back out, re-serializing huddle data so in-memory geometry edits are included.
 * Parsing reuses one HuddleGeometry instance, whose surface and material lists are appended to on
 * every huddle parse.
 */
using System.Text;
using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Abstract.Enums;
using M3DToolBox.Exceptions;
using M3DToolBox.Extensions;

// ReSharper disable InconsistentNaming
// ReSharper disable ConvertToUsingDeclaration

namespace M3DToolBox.Impl._3DModel;

public class ModelDataContainer : IModelDataContainer
{
    #region Constants

    /// <summary>
    /// Detection compares these strings byte by byte against the start of the data. The huddle
    /// header is 13 characters, and every SAT header is 20.
    /// </summary>
    internal const string HUDDLE_HEADER = "DlxHuddleGeom";
    internal const string SAT_FILE_HEADER_106 = "106 0 1 0           ";
    internal const string SAT_FILE_HEADER_201 = "201 0 1 0           ";
    internal const string SAT_FILE_HEADER_400 = "400 0 1 0           ";
    internal const string SAT_FILE_HEADER_500 = "500 0 1 0           ";
    internal const string SAT_FILE_HEADER_600 = "600 0 1 0           ";

    #endregion

    #region Properties

    public GeometricFileType Format { get; private set; }
    public IHuddleGeometry HuddleGeometry { get; }
    internal byte[] Data { get; set; }

    /// <summary>
    /// Text is decoded from Data only on the first SatContent access; it stays empty until a SAT
    /// file is parsed.
    /// </summary>
    private Lazy<string> _satContent;

    public string SatContent => _satContent.Value;

    #endregion

    public ModelDataContainer()
    {
        HuddleGeometry = new HuddleGeometry();
        _satContent = new Lazy<string>(() => string.Empty);
        Data = Array.Empty<byte>();
    }

    public void SetModelFile(string path)
    {
        SetModelFile(File.ReadAllBytes(path));
    }

    /// <summary>
    /// Only huddle and SAT content is parsed; 3DS and undefined data are just stored in Data.
    /// </summary>
    public void SetModelFile(byte[] content)
    {
        Data = content;
        Format = DetectGeomFileType(content);

        switch (Format)
        {
            case GeometricFileType.Huddle:
            case GeometricFileType.Sat:
                using (var memoryStream = new MemoryStream(Data))
                {
                    Parse(memoryStream);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The given geometry is serialized and the bytes reparsed into this container's own
    /// HuddleGeometry, so later changes to the argument are not reflected. The version must be 1.0,
    /// or the reparse throws InvalidHuddleVersionException.
    /// </summary>
    public void SetHuddleGeometry(IHuddleGeometry huddle)
    {
        if (huddle == null)
        {
            throw new ArgumentNullException(nameof(huddle));
        }

        using (var memoryStream = new MemoryStream())
        {
            byte[] fileData;
            using (var writer = new BinaryWriter(memoryStream))
            {
                huddle.WriteGeometry(writer);
            }

            // MemoryStream.ToArray still works after the BinaryWriter has closed the stream.
            fileData = memoryStream.ToArray();
            SetModelFile(fileData);
        }
    }

    /// <summary>
    /// Detection reads up to 100 bytes from the current position and advances it. Parse then
    /// rereads from the start.
    /// </summary>
    public void Read(Stream stream)
    {
        if (stream.Length <= 0)
        {
            throw new EndOfStreamException("Stream can not be read end of data");
        }

        Format = DetectGeomFileType(stream);
        Parse(stream);
    }

    private void Parse(Stream stream)
    {
        if (Format == GeometricFileType.Huddle)
        {
            // Reads the caller's MemoryStream in place. Disposing the reader closes that stream,
            // and Data receives the stream's entire content.
            if (stream is MemoryStream memoryStream)
            {
                using (var reader = new BinaryReader(memoryStream))
                {
                    HuddleGeometry.ReadGeometry(reader);
                    Data = memoryStream.ToArray();
                }
            }
            else
            {
                // Other stream types are copied from offset zero into memory first, because
                // ReadGeometry seeks absolutely.
                using (var ms = new MemoryStream((int)stream.Length))
                {
                    _ = stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(ms);

                    using (var reader = new BinaryReader(ms))
                    {
                        HuddleGeometry.ReadGeometry(reader);
                        Data = ms.ToArray();
                    }
                }
            }

            return;
        }

        if (Format == GeometricFileType.Sat)
        {
            // The whole stream is captured, rewound to zero by the ToArray extension, and UTF-8
            // decoding is deferred.
            Data = stream.ToArray();

            _satContent = new Lazy<string>(() => Encoding.UTF8.GetString(Data));
            return;
        }

        // For any other format, only the raw bytes are kept.
        if (stream is MemoryStream readMemoryStream)
        {
            Data = readMemoryStream.ToArray();
            return;
        }

        using (var ms = new MemoryStream((int)stream.Length))
        {
            _ = stream.Seek(0, SeekOrigin.Begin);
            stream.CopyTo(ms);
            Data = ms.ToArray();
        }
    }

    /// <summary>
    /// Returns Undefined only when the data is shorter than 13 bytes, the shortest header. A first
    /// pair of 0x4D bytes wins before any header comparison.
    /// </summary>
    internal static GeometricFileType DetectGeomFileType(byte[] data)
    {
        if (data.Length < HUDDLE_HEADER.Length &&
            data.Length < SAT_FILE_HEADER_106.Length &&
            data.Length < SAT_FILE_HEADER_600.Length &&
            data.Length < SAT_FILE_HEADER_201.Length &&
            data.Length < SAT_FILE_HEADER_400.Length &&
            data.Length < SAT_FILE_HEADER_500.Length)
        {
            return GeometricFileType.Undefined;
        }

        if (data[0] == 0x4d && data[1] == 0x4d)
        {
            return GeometricFileType._3Ds;
        }

        if (DoesHeaderMatch(data, HUDDLE_HEADER))
        {
            return GeometricFileType.Huddle;
        }

        if (DoesHeaderMatch(data, SAT_FILE_HEADER_600) ||
            DoesHeaderMatch(data, SAT_FILE_HEADER_400) ||
            DoesHeaderMatch(data, SAT_FILE_HEADER_106) ||
            DoesHeaderMatch(data, SAT_FILE_HEADER_201) ||
            DoesHeaderMatch(data, SAT_FILE_HEADER_500))
        {
            return GeometricFileType.Sat;
        }

        return GeometricFileType.Undefined;
    }

    /// <summary>
    /// Fills a zeroed 100-byte buffer from the current position, ignoring the count actually read.
    /// Because the array is always 100 bytes long, the length check in the byte[] overload never
    /// applies here.
    /// </summary>
    internal static GeometricFileType DetectGeomFileType(Stream data)
    {
        var rgBuffer = new byte[100];
        _ = data.Read(rgBuffer, 0, Math.Min(100, (int)data.Length));

        return DetectGeomFileType(rgBuffer);
    }

    /// <summary>
    /// A prefix test: each data byte must equal the character code at the same position of the
    /// header.
    /// </summary>
    private static bool DoesHeaderMatch(byte[] data, string header)
    {
        var bfound = true;
        for (var i = 0; i < header.Length; i++)
        {
            if (data[i] != header[i])
            {
                bfound = false;
                break;
            }
        }

        return bfound;
    }

    /// <summary>
    /// Huddle content is rewritten from HuddleGeometry, which refreshes Data; any other format
    /// writes Data unchanged. GetBuffer may be longer than the content, hence the slice to
    /// ms.Length.
    /// </summary>
    public void Write(BinaryWriter writer)
    {
        if (Format == GeometricFileType.Huddle)
        {
            using (var ms = new MemoryStream())
            {
                using (var tmpWriter = new BinaryWriter(ms))
                {
                    HuddleGeometry.WriteGeometry(tmpWriter);

                    writer.BaseStream.SetLength(writer.BaseStream.Position + ms.Length);

                    Data = ms.GetBuffer().AsSpan(0, (int)ms.Length).ToArray();
                    writer.BaseStream.Write(Data, 0, Data.Length);
                }
            }
        }
        else
        {
            writer.BaseStream.SetLength(writer.BaseStream.Position + Data.Length);
            writer.BaseStream.Write(Data, 0, Data.Length);
        }
    }
}
