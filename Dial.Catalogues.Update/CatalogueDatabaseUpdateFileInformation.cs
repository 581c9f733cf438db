using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dial.Catalogues.Update
{
    /// <summary>
    /// One entry of the database update index on the update server: a zip archive of files that
    /// replace those in the database folder, and the database timestamp it brings.
    /// </summary>
    [Serializable]
    public class CatalogueDatabaseUpdateFileInformation
    {
        public long Timestamp { get; set; }

        public string DownloadUrl { get; set; }

        public string FileName => Path.GetFileName(DownloadUrl);

        /// <summary>
        /// The entries newer than <paramref name="databaseTimestamp"/>, oldest first, in the order
        /// they are applied.
        /// </summary>
        public static IList<CatalogueDatabaseUpdateFileInformation> SelectNewerThan(IEnumerable<CatalogueDatabaseUpdateFileInformation> index, long databaseTimestamp)
        {
            return index.Where(update => update.Timestamp > databaseTimestamp).OrderBy(update => update.Timestamp).ToList();
        }

        public static void SaveIndex(IEnumerable<CatalogueDatabaseUpdateFileInformation> index, string fileName)
        {
            BinaryFile.Save(index.ToList(), fileName);
        }

        public static List<CatalogueDatabaseUpdateFileInformation> LoadIndex(string fileName)
        {
            return BinaryFile.Load<List<CatalogueDatabaseUpdateFileInformation>>(fileName);
        }
    }
}
