#if NETSTANDARD2_0
namespace System.IO
{
    /// <summary>
    /// BinaryReader.Read(Span&lt;byte&gt;) of newer .NET: one read from the base stream.
    /// </summary>
    internal static class BinaryReaderPolyfill
    {
        public static int Read(this BinaryReader reader, Span<byte> buffer) => reader.BaseStream.Read(buffer);
    }
}

namespace System.Text
{
    /// <summary>
    /// Decoder.GetChars(ReadOnlySpan&lt;byte&gt;, Span&lt;char&gt;, bool) of newer .NET.
    /// </summary>
    internal static class DecoderPolyfill
    {
        public static int GetChars(this Decoder decoder, ReadOnlySpan<byte> bytes, Span<char> chars, bool flush)
        {
            var byteArray = bytes.ToArray();
            var charArray = new char[chars.Length];
            var count = decoder.GetChars(byteArray, 0, byteArray.Length, charArray, 0, flush);
            charArray.AsSpan(0, count).CopyTo(chars);
            return count;
        }
    }
}
#endif
