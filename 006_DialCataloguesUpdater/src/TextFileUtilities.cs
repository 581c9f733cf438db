/*
 * Appends text lines to files, creating the target folder first, and turns byte counts into short
 * readable sizes such as "1.5 KB".
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Dial.Catalogues.Update;

namespace Dial.Catalogues.Updater
{
    internal static class TextFileUtilities
    {
        internal static void WriteToTextFile(string fileName, string text)
        {
            WriteToTextFile(fileName, text, true, Encoding.GetEncoding("windows-1252"));
        }

        internal static void WriteToTextFile(string fileName, string text, bool append, Encoding encoding)
        {
            // Permissions are set on the folder above the file's own folder, so the file's folder
            // can then be created inside it; for a path ending Logs\UpdateErrors.log this is the
            // parent of Logs.
            PermissionTools.SetFolderPermissionIfRequired(Path.GetDirectoryName(Path.GetDirectoryName(fileName)));
            if (!Directory.Exists(Path.GetDirectoryName(fileName))) Directory.CreateDirectory(Path.GetDirectoryName(fileName)!);
            using var streamWriter = new StreamWriter(fileName, append, encoding);
            try { streamWriter.WriteLine(text); }
            finally { streamWriter.Flush(); streamWriter.Close(); }
        }

        /// <summary>
        /// Each value is the divisor used when stepping up into that unit; the first step divides
        /// by 1 and only labels the value as B.
        /// </summary>
        private static readonly List<KeyValuePair<string, int>> _sizes = new()
        {
            new KeyValuePair<string, int>("B", 1),
            new KeyValuePair<string, int>("KB", 1024),
            new KeyValuePair<string, int>("MB", 1024),
            new KeyValuePair<string, int>("GB", 1024),
            new KeyValuePair<string, int>("TB", 1024)
        };

        public static string ConvertFileSize(double size)
        {
            var unit = "B";
            var i = 0;
            while (true)
            {
                // The loop switches units at 1000 but divides by 1024: 1500 stays 1500 B, then
                // becomes 1.46 KB, shown as 1.5 KB. At 1000 TB or more the index passes the last
                // entry and the list throws ArgumentOutOfRangeException.
                if (size < 1000) break;
                size /= _sizes[i].Value;
                unit = _sizes[i].Key;
                i++;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0:0.0} {1}", size, unit);
        }

        public static string ConvertFileSize(long size)
        {
            return ConvertFileSize((double)size);
        }
    }
}
