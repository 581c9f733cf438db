using System.Security.Cryptography;
using System.Text;

namespace Dial.Security.Cryptography
{
    /// <summary>
    /// MD5 digests as 32 lower-case hexadecimal digits, the form kept in the Checksum columns.
    /// </summary>
    public static class MD5Hash
    {
        public static string ComputeHash(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(data);
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// The digest of the text's UTF-8 bytes.
        /// </summary>
        public static string ComputeHash(string text)
        {
            return ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }
}
