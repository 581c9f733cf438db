/*
 * Copies a seekable stream's entire content into a new array, always starting from position zero.
 */
namespace M3DToolBox.Extensions;

public static class StreamExtensions
{
    public static byte[] ToArray(this Stream input)
    {
        var buffer = new byte[input.Length];
        _ = input.Seek(0, SeekOrigin.Begin);

        var offset = 0;
        int read;
        // Read may return fewer bytes than requested, so the loop continues until the buffer is
        // full or Read returns 0.
        while (offset < buffer.Length && (read = input.Read(buffer, offset, buffer.Length - offset)) > 0)
        {
            offset += read;
        }

        return buffer;
    }
}
