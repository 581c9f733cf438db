using System;
using System.IO;

namespace Dial.Catalogues.Update
{
    /// <summary>
    /// The catalogue update information file on the update server: the newest catalogue version
    /// and where its setup is.
    /// </summary>
    [Serializable]
    public class CatalogueUpdateReleaseInformation
    {
        public string Version { get; set; }

        public string DownloadUrl { get; set; }

        public string FileName => Path.GetFileName(DownloadUrl);

        public void Save(string fileName)
        {
            BinaryFile.Save(this, fileName);
        }

        public static CatalogueUpdateReleaseInformation Load(string fileName)
        {
            return BinaryFile.Load<CatalogueUpdateReleaseInformation>(fileName);
        }
    }
}
