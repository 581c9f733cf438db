using System.Text;
using Crc32Algorithm = System.IO.Hashing.Crc32;

namespace Dial.Security.Cryptography
{
    /// <summary>
    /// CRC-32 (IEEE 802.3) checksums of text, as ULDEngine combines them into a luminaire's id.
    /// </summary>
    public static class CRC32
    {
        /// <summary>
        /// The checksum of the text's UTF-8 bytes as a signed int; null counts as empty text (0).
        /// </summary>
        public static int ComputeInt(string text)
        {
            return unchecked((int)Crc32Algorithm.HashToUInt32(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
