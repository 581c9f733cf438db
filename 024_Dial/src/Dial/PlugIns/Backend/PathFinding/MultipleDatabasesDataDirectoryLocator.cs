using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Backend.DatabaseInfoReader;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Backend.PathFinding
{
    /// <summary>
    /// Represents the algorihm, in order to search for the locations of a searchtable for multiple databases.
    /// </summary>
    public sealed class MultipleDatabasesDataDirectoryLocator : IDataDirectoryLocator
    {
        private IFileSystem _fileSystem;
        private readonly InstrumentationSource _instrumentationSource;
        private readonly ILogger<MultipleDatabasesDataDirectoryLocator> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleDatabasesDataDirectoryLocator"/> class for unit tests.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="loggerFactory">The logger factory used to create a logger with context information for the result list of article to result list artice.</param>
        /// <param name="instrumentationSource">The instrumentation source.</param>
        public MultipleDatabasesDataDirectoryLocator(IFileSystem fileSystem, ILoggerFactory loggerFactory, InstrumentationSource instrumentationSource)
        {
            _fileSystem = fileSystem;
            _instrumentationSource = instrumentationSource;
            _logger = loggerFactory.CreateLogger<MultipleDatabasesDataDirectoryLocator>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleDatabasesDataDirectoryLocator"/> class.
        /// </summary>
        /// <param name="loggerFactory">The logger factory used to create a logger with context information for the result list of article to result list artice.</param>
        /// <param name="instrumentationSource">The instrumentation source.</param>
        public MultipleDatabasesDataDirectoryLocator(ILoggerFactory loggerFactory, InstrumentationSource instrumentationSource)
            : this(new FileSystem(), loggerFactory, instrumentationSource)
        {
        }

        /// <summary>
        /// Gets the directories.
        /// </summary>
        /// <param name="rootPath">The root path.</param>
        /// <returns></returns>
        public IEnumerable<IDirectoryInfo> GetDirectories(string rootPath)
        {
            try
            {
                _logger.MethodCalled(nameof(GetDirectories));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(GetDirectories), System.Diagnostics.ActivityKind.Internal))
                {
                    // Creating the DirectoryInfo does not touch the disk. A missing root only
                    // fails at GetDirectories, which throws, is logged and is rethrown.
                    IDirectoryInfo di = _fileSystem.DirectoryInfo.New(rootPath);
                    List<IDirectoryInfo> databaseDirectories = new();

                    // Only the direct children of rootPath are checked, not deeper levels and not
                    // rootPath itself. The result follows the file system's enumeration order and
                    // is not sorted.
                    foreach (var subDirectory in di.GetDirectories())
                    {
                        // The helper adds to the list it is given and returns that same instance,
                        // so this reassignment never swaps the list.
                        databaseDirectories = AddDirectoryIfContainsDataForCatalogue(subDirectory, databaseDirectories);
                    }

                    return databaseDirectories;
                }
            }
            catch (System.Exception exception)
            {
                _logger.UnhandledException(exception, nameof(GetDirectories));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetDirectories));
            }
        }

        /// <summary>
        /// Adds directory if contains data for catalogue.
        /// </summary>
        /// <param name="subDirectory">The sub directory.</param>
        /// <param name="databaseDirectories">The database directories.</param>
        /// <returns></returns>
        private List<IDirectoryInfo> AddDirectoryIfContainsDataForCatalogue(IDirectoryInfo subDirectory, List<IDirectoryInfo> databaseDirectories)
        {
            _logger.MethodCalled(nameof(AddDirectoryIfContainsDataForCatalogue));

            try
            {
                // Only files directly inside the subdirectory count. Files in nested folders, such
                // as a version folder, are not seen here.
                var filesWithinSubDirectory = subDirectory.GetFiles();
                var onlineDataDetected = IsOnlineData(filesWithinSubDirectory);
                // The non-short-circuit `|` evaluates both checks. A folder that is both online
                // and offline is still added only once.
                if (IsOfflineData(filesWithinSubDirectory) | onlineDataDetected)
                {
                    databaseDirectories.Add(subDirectory);
                }

                return databaseDirectories;
            }
            finally
            {
                _logger.MethodFinished(nameof(AddDirectoryIfContainsDataForCatalogue));
            }
        }

        /// <summary>
        /// Determines whether [is data version file] [the specified files within sub directory].
        /// </summary>
        /// <param name="filesWithinSubDirectory">The files within sub directory.</param>
        /// <returns>
        ///   <c>true</c> if [is data version file] [the specified files within sub directory]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOnlineData(IFileInfo[] filesWithinSubDirectory)
        {
            _logger.MethodCalled(nameof(IsOnlineData));

            try
            {
                // A folder counts as online as soon as any file named DataVersion exists. Its
                // content is not read here.
                return filesWithinSubDirectory.Any(IsDataVersionFile);
            }
            finally
            {
                _logger.MethodFinished(nameof(IsOnlineData));
            }
        }

        /// <summary>
        /// Determines whether [is data version file] [the specified files within sub directory].
        /// </summary>
        /// <param name="filesWithinSubDirectory">The files within sub directory.</param>
        /// <returns>
        ///   <c>true</c> if [is data version file] [the specified files within sub directory]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOfflineData(IFileInfo[] filesWithinSubDirectory)
        {
            _logger.MethodCalled(nameof(IsOfflineData));

            try
            {
                var isDatabaseInfoFilePresent = filesWithinSubDirectory.Any(IsDatabaseInfoFile);
                // Offline data needs both the catalogue file and the database info file in the
                // same folder. Either one alone is not enough.
                return filesWithinSubDirectory.Any(IsDatabaseFile) && isDatabaseInfoFilePresent;
            }
            finally
            {
                _logger.MethodFinished(nameof(IsOfflineData));
            }
        }

        /// <summary>
        /// Determines whether [is data version file] [the specified file].
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        ///   <c>true</c> if [is data version file] [the specified file]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDataVersionFile(IFileInfo file)
        {
            _logger.MethodCalled(nameof(IsDataVersionFile));

            try
            {
                // The whole file name is compared, extension included, without regard to case, so
                // "dataversion" matches but "DataVersion.txt" does not.
                return file.Name.Equals("DataVersion", System.StringComparison.InvariantCultureIgnoreCase);
            }
            finally
            {
                _logger.MethodFinished(nameof(IsDataVersionFile));
            }
        }

        /// <summary>
        /// Determines whether [is database information file] [the specified file].
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        ///   <c>true</c> if [is database information file] [the specified file]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDatabaseInfoFile(IFileInfo file)
        {
            _logger.MethodCalled(nameof(IsDatabaseInfoFile));

            try
            {
                return file.Name.Equals(DatabaseInfoReader.DatabaseInfoReader.DatabaseInfoFileName, System.StringComparison.InvariantCultureIgnoreCase);
            }
            finally
            {
                _logger.MethodFinished(nameof(IsDatabaseInfoFile));
            }
        }

        /// <summary>
        /// Determines whether [is database file] [the specified file].
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        ///   <c>true</c> if [is database file] [the specified file]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDatabaseFile(IFileInfo file)
        {
            _logger.MethodCalled(nameof(IsDatabaseFile));

            try
            {
                // The whole file name is compared without regard to case, so "catalogue.DXB"
                // matches but a differently named .dxb file does not.
                return file.Name.Equals("Catalogue.dxb", System.StringComparison.InvariantCultureIgnoreCase);
            }
            finally
            {
                _logger.MethodFinished(nameof(IsDatabaseFile));
            }
        }
    }
}
