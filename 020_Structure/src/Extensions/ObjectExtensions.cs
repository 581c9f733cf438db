using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Structure.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// A deep copy by a round trip through BinaryFormatter, so the object's type and everything
        /// it holds must be serializable.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static T DeepClone<T>(this T source)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
