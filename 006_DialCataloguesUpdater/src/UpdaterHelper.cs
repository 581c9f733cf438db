/*
 * Finds CatalogueUpdater.exe beside the running application or in its Updater subfolder.
 */
using System.IO;
using System.Windows.Forms;

namespace Dial.Catalogues.Updater
{
    public static class UpdaterHelper
    {
        public const string NameOfExecutable = "CatalogueUpdater.exe";

        public static string GetUpdaterPath()
        {
            return GetUpdaterPath(Application.StartupPath);
        }

        public static string GetUpdaterPath(string applicationPath)
        {
            var pathWhenNotInUpdaterFolder = Path.Combine(applicationPath, NameOfExecutable);
            // Only the first path is checked. For start folder X it returns X\CatalogueUpdater.exe
            // if that file exists, otherwise X\Updater\CatalogueUpdater.exe, even when that file
            // is missing too.
            return File.Exists(pathWhenNotInUpdaterFolder) ? pathWhenNotInUpdaterFolder : Path.Combine(applicationPath, "Updater", NameOfExecutable);
        }
    }
}
