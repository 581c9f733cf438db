/*
 * Saves an object to a file and reads it back with BinaryFormatter. Save overwrites any existing
 * file, and Load casts the result to T, which throws InvalidCastException when the file holds
 * another type.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dial.Catalogues.Update
{
    /// <summary>
    /// The update server's .bin files: objects written with the binary formatter.
    /// </summary>
    internal static class BinaryFile
    {
        internal static void Save(object value, string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(stream, value);
            }
        }

        internal static T Load<T>(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
