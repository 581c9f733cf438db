/*
 * Reading helpers for the binary layout that the writer extensions produce: length-prefixed UTF-16
 * strings, 16-byte GUIDs, Int32 enums, and vectors stored as little-endian doubles. They read from
 * the current stream position, so callers must invoke them in exactly the order the fields were
 * written. CheckForParsingError is meant to run last, to prove the whole stream was consumed.
 */
using System.Buffers.Binary;
using System.Text;
using M3DToolBox.Exceptions;
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Extensions;

public static class BinaryReaderExtensions
{
    /// <summary>
    /// Up to 256 chars (512 bytes) go on the stack; longer strings use heap arrays.
    /// </summary>
    private const int MaxStackAllocChars = 256;
    /// <summary>
    /// Any unread byte left after a full parse counts as a format error, so trailing data is
    /// rejected rather than ignored.
    /// </summary>
    public static void CheckForParsingError(this BinaryReader reader)
    {
        if (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            throw new ParsingException("Parsing error");
        }
    }

    /// <summary>
    /// A ULD string is a UInt32 character count followed by that many UTF-16LE code units; a count
    /// of zero yields an empty string.
    /// </summary>
    public static string ReadUldString(this BinaryReader reader)
    {
        var number = reader.ReadUInt32();
        if (number <= 0)
        {
            return string.Empty;
        }

        // Counts above int.MaxValue / 2 would overflow the 2 * count byte size. On seekable
        // streams the byte size must also fit in what remains: 10 chars need 20 bytes, so 19
        // remaining bytes throw.
        if (number > int.MaxValue / 2 ||
            (reader.BaseStream.CanSeek &&
             2L * number > reader.BaseStream.Length - reader.BaseStream.Position))
        {
            throw new ParsingException("Invalid string length");
        }

        var count = (int)number;

        Span<char> retVal = count <= MaxStackAllocChars ? stackalloc char[count] : new char[count];
        Span<byte> buffer = count <= MaxStackAllocChars ? stackalloc byte[2 * count] : new byte[2 * count];
        // The number of bytes read is discarded, so this does not compare the bytes received with
        // the buffer size.
        _ = reader.Read(buffer);

        // flush=true makes the decoder emit any trailing partial state instead of holding it back.
        _ = Encoding.Unicode.GetDecoder().GetChars(buffer, retVal, true);

        return new string(retVal.ToArray());
    }

    /// <summary>
    /// The 16 bytes are taken in Guid byte-array order, which matches what WriteGuid emits via
    /// ToByteArray.
    /// </summary>
    public static Guid ReadGuid(this BinaryReader reader)
    {
        Span<byte> data = stackalloc byte[SizeCalculator.SizeOfGuid];
        _ = reader.Read(data);

        return new Guid(data.ToArray());
    }

    /// <summary>
    /// The Int32 is converted with Enum.ToObject, which does not check that the value is a defined
    /// member of T.
    /// </summary>
    public static T ReadEnum<T>(this BinaryReader reader)
    {
        var data = reader.ReadInt32();

        return (T)Enum.ToObject(typeof(T), data);
    }

    /// <summary>
    /// 24 bytes hold X, Y and Z as little-endian doubles, in that order, whatever the machine's
    /// byte order.
    /// </summary>
    public static Vector3D ReadVector3D(this BinaryReader reader)
    {
        Span<byte> buffer = stackalloc byte[SizeCalculator.SizeOfVector3D];
        _ = reader.Read(buffer);

        return new Vector3D
        {
            X = BinaryPrimitives.ReadDoubleLittleEndian(buffer.Slice(0, sizeof(double))),
            Y = BinaryPrimitives.ReadDoubleLittleEndian(buffer.Slice(sizeof(double), sizeof(double))),
            Z = BinaryPrimitives.ReadDoubleLittleEndian(buffer.Slice(2 * sizeof(double)))
        };
    }

    public static Vector2D ReadVector2D(this BinaryReader reader)
    {
        Span<byte> buffer = stackalloc byte[SizeCalculator.SizeOfVector2D];
        _ = reader.Read(buffer);

        return new Vector2D
        {
            X = BinaryPrimitives.ReadDoubleLittleEndian(buffer.Slice(0, sizeof(double))),
            Y = BinaryPrimitives.ReadDoubleLittleEndian(buffer.Slice(sizeof(double)))
        };
    }
}
