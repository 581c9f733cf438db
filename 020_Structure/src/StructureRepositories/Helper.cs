/*
 * Small static helpers: comparing dotted version strings numerically, cutting a string to a
 * maximum length, and writing an object graph to a file or reading it back with BinaryFormatter.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace StructureRepositories
{
    internal static class Helper
    {
        /// <summary>
        /// True when the second dotted version is higher than the first, e.g. ("3.10.2.0",
        /// "3.10.3.0"). Missing parts count as 0; an empty or unreadable version counts as 0.0.
        /// </summary>
        public static bool IsSecondVersionBigger(string firstVersion, string secondVersion)
        {
            // System.Version compares part by part as numbers, so ("3.9", "3.10") is true because
            // 9 < 10, although a string comparison would order them the other way.
            return ParseVersion(secondVersion) > ParseVersion(firstVersion);
        }

        private static Version ParseVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return new Version(0, 0, 0, 0);
            }

            string[] parts = version.Trim().Split('.');
            int[] numbers = new int[4];
            for (int i = 0; i < parts.Length && i < numbers.Length; i++)
            {
                if (!int.TryParse(parts[i], out numbers[i]) || numbers[i] < 0)
                {
                    return new Version(0, 0, 0, 0);
                }
            }

            return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
        }

        /// <summary>
        /// The text cut to at most maxLength characters; null stays null.
        /// </summary>
        public static string ShortenString(string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }

            // A negative maxLength skips the check above and makes Substring throw
            // ArgumentOutOfRangeException.
            return text.Substring(0, maxLength);
        }

        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void Serialize(object graph, string fileName)
        {
            // FileMode.Create overwrites an existing file and creates a missing one.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(stream, graph);
            }
        }

        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static object Deserialize(string fileName)
        {
            // FileMode.Open throws FileNotFoundException when the file is missing.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
