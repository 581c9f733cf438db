using System;
using System.Collections.Generic;
using System.IO;

namespace Dial.Catalogues.Updater.Data
{
    /// <summary>
    /// Reads one entry from the arguments that Updater.StartUpdater passes, as returned by
    /// Environment.GetCommandLineArgs (index 0 is the updater itself):
    /// 1 catalogue executable, 2 its startup arguments, 3 database path, 4 update folder,
    /// 5 catalogue update information URL, 6 database update index URL, 7 downloader class name
    /// (empty: default), 8 number of download retries, 9 suppress user requests (1/0),
    /// 10 delete downloads after the update (1/0), 11 delete backups after the update (1/0),
    /// 12 error log file, 13 close the updater automatically (1/0), 14 delay before closing (ms).
    /// </summary>
    public static class CommandLineDataParser
    {
        public static IList<UpdateData> Parse(string[] args)
        {
            if (args.Length < 15) throw new ArgumentException("Invalid update arguments: 14 are required, " + (args.Length - 1) + " were given.");

            UpdateData data = new UpdateData
            {
                CatalogueExecutableFilename = args[1],
                CatalogueStartupArguments = args[2],
                CatalogueDatabaseLocation = args[3],
                CatalogueUpdateLocation = args[4],
                CatalogueUpdateInformationUrl = args[5],
                CatalogueDatabaseUpdateIndexUrl = args[6],
                DownloaderClassName = args[7],
                NumberOfDownloadRetries = int.Parse(args[8]),
                SuppressUserRequestMessages = UpdateData.ParseBoolean(args[9]),
                DeleteDownloadsAfterUpdate = UpdateData.ParseBoolean(args[10]),
                DeleteBackupsAfterUpdate = UpdateData.ParseBoolean(args[11]),
                ErrorLogFileName = args[12],
                CloseUpdaterAutomatically = UpdateData.ParseBoolean(args[13]),
                DelayTimeBeforeUpdaterIsClosed = int.Parse(args[14]),
                CatalogueUpdateLabel = Path.GetFileNameWithoutExtension(args[1]),
            };
            data.Validate();
            return new List<UpdateData> { data };
        }
    }
}
