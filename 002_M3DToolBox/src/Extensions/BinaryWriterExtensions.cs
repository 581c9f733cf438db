/*
 * Writing counterparts to the reader extensions, producing the same byte layout: ULD strings, GUID
 * bytes, enums as Int32 and vectors as little-endian doubles. Most methods build the bytes in a
 * buffer and send them to BaseStream in one write call.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Extensions;

public static class BinaryWriterExtensions
{
    /// <summary>
    /// Null and empty both write a zero count, so an empty string comes back on read; null is not
    /// preserved.
    /// </summary>
    public static void WriteUldString(this BinaryWriter writer, string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            writer.Write(0u);
            return;
        }

        var length = (uint)data.Length;
        // The prefix and payload share one array. For example, "ab" gives 4 + 2 * 2 = 8 bytes:
        // count 2, then four UTF-16LE bytes.
        var buffer = new byte[sizeof(uint) + (length * sizeof(char))];
        BinaryPrimitives.WriteUInt32LittleEndian(buffer, length);
        _ = Encoding.Unicode.GetBytes(data.ToCharArray(), 0, (int)length, buffer, sizeof(uint));

        writer.BaseStream.Write(buffer, 0, buffer.Length);
    }

    public static void WriteGuid(this BinaryWriter writer, Guid guid)
    {
        // ToByteArray produces the same 16-byte order that ReadGuid hands to the Guid constructor.
        var data = guid.ToByteArray();
        writer.BaseStream.Write(data, 0, data.Length);
    }

    public static void WriteEnum(this BinaryWriter writer, Enum enu)
    {
        // Convert.ToInt32 throws OverflowException for enum values outside the Int32 range, such
        // as large values of a uint-based enum.
        writer.Write(Convert.ToInt32(enu, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Writes the same 24-byte little-endian X, Y, Z layout that ReadVector3D expects.
    /// </summary>
    public static void Write(this BinaryWriter writer, Vector3D vector)
    {
        Span<byte> buffer = stackalloc byte[SizeCalculator.SizeOfVector3D];
        BinaryPrimitives.WriteDoubleLittleEndian(buffer.Slice(0, sizeof(double)), vector.X);
        BinaryPrimitives.WriteDoubleLittleEndian(buffer.Slice(sizeof(double), sizeof(double)), vector.Y);
        BinaryPrimitives.WriteDoubleLittleEndian(buffer.Slice(2 * sizeof(double)), vector.Z);

        writer.BaseStream.Write(buffer);
    }

    /// <summary>
    /// Writes 16 bytes, X then Y as little-endian doubles, matching ReadVector2D.
    /// </summary>
    public static void Write(this BinaryWriter writer, Vector2D vector)
    {
        Span<byte> buffer = stackalloc byte[SizeCalculator.SizeOfVector2D];
        BinaryPrimitives.WriteDoubleLittleEndian(buffer.Slice(0, sizeof(double)), vector.X);
        BinaryPrimitives.WriteDoubleLittleEndian(buffer.Slice(sizeof(double)), vector.Y);

        writer.BaseStream.Write(buffer);
    }
}
