/*
 * Finds search table files for one or more catalogue databases under a root folder.
 * TryGetSearchTablePaths asks the injected directory locator for database folders. For each folder
 * it reads a version number with GetDataVersionFromFile and reads the database metadata, then
 * calls TryGetSearchTablePath, which probes file paths built by BuildPathToSearchTableFile using a
 * locale fallback. GetSearchTablePaths turns a failed search into a FileNotFoundException.
 * GetDataVersionFromFile writes each parsed version into the instance field _dataVersion, so every
 * call on one instance shares that field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models;
using Dial.PlugIns.Models.Enums;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Backend.PathFinding
{
    /// <summary>
    /// Searches for available SearchTables in the specified root path.
    /// </summary>
    public class SearchTableLocator : ISearchTableLocator
    {
        /// <summary>
        /// Supplies the database folders under the root; if it returns none, the root itself is
        /// treated as a single unnamed database.
        /// </summary>
        private IDataDirectoryLocator _dataFolderLocationAlgorithm;
        private IFileSystem _fileSystem;
        private readonly InstrumentationSource _instrumentationSource;

        /// <summary>
        /// A version of 0 means no version subfolder is used, both for metadata lookup and for the
        /// search table path.
        /// </summary>
        private const int DataVersionNotApplicable = 0;
        private const int DataVersionNotRead = -1;

        /// <summary>
        /// Starts at DataVersionNotRead. int.TryParse in GetDataVersionFromFile writes to it
        /// directly, so after a failed parse it holds 0 rather than the previous value.
        /// </summary>
        private int _dataVersion;

        private readonly ILogger<SearchTableLocator> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchTableLocator"/> class for unit tests.
        /// </summary>
        /// <param name="directoryLocator">Directory locating algorithm.</param>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="loggerFactory">The logger factory used to create a logger with context information for the result list of article to result list artice.</param>
        /// <param name="instrumentationSource">The instrumentation source.</param>
        public SearchTableLocator(IDataDirectoryLocator directoryLocator, IFileSystem fileSystem, ILoggerFactory loggerFactory, InstrumentationSource instrumentationSource)
        {
            _dataFolderLocationAlgorithm = directoryLocator;
            _fileSystem = fileSystem;
            _instrumentationSource = instrumentationSource;
            _dataVersion = DataVersionNotRead;
            _logger = loggerFactory.CreateLogger<SearchTableLocator>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchTableLocator"/> class.
        /// </summary>
        /// <param name="loggerFactory">The logger factory used to create a logger with context information for the result list of article to result list artice.</param>
        /// <param name="instrumentationSource">The instrumentation source.</param>
        public SearchTableLocator(ILoggerFactory loggerFactory, InstrumentationSource instrumentationSource)
            : this(new MultipleDatabasesDataDirectoryLocator(new FileSystem(), loggerFactory, instrumentationSource), new FileSystem(), loggerFactory, instrumentationSource)
        {
        }

        /// <summary>
        /// Gets path to SearchTableContent file for a in the specified language.
        /// </summary>
        /// <param name="rootPath">Root path of the directory that contains databases.</param>
        /// <param name="lcid">Locale ID</param>
        /// <param name="fileFormat">The file format, that is searched for.</param>
        /// <returns>Path to SearchTable file or null.</returns>
        public List<SearchTableLocationInformation> GetSearchTablePaths(string rootPath, int lcid, SearchTableFileFormats fileFormat)
        {
            try
            {
                _logger.MethodCalled(nameof(GetSearchTablePaths));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(GetSearchTablePaths), System.Diagnostics.ActivityKind.Internal))
                {
                    // Any false result becomes an exception here, so callers of this method never
                    // receive a partial list.
                    if (!TryGetSearchTablePaths(rootPath, lcid, out List<SearchTableLocationInformation> tablePaths, fileFormat))
                    {
                        throw new FileNotFoundException("Could not locate SearchTable file");
                    }

                    return tablePaths;
                }
            }
            catch (System.Exception exception)
            {
                _logger.UnhandledException(exception, nameof(GetSearchTablePaths));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetSearchTablePaths));
            }
        }

        /// <summary>
        /// Searches through the root path, gets all catalog directories and determines a list of <see cref="SearchTableLocationInformation"/> for each of those directories (catalogs). 
        /// Returns <c>true</c> if all search tables could be found, <c>false</c> if file loading or reading DataVersion failed.
        /// </summary>
        /// <param name="rootPath">The root path of the catalog data.</param>
        /// <param name="lcid">LCID language code.</param>
        /// <param name="dataInformation">The resulting list of <see cref="SearchTableLocationInformation"/>.</param>
        /// <param name="fileFormat">The file format that is searched for.</param>
        /// <returns>A boolean that marks loading success.</returns>
        public bool TryGetSearchTablePaths(string rootPath, int lcid, out List<SearchTableLocationInformation> dataInformation, SearchTableFileFormats fileFormat)
        {
            try
            {
                _logger.MethodCalled(nameof(TryGetSearchTablePaths));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(TryGetSearchTablePaths), System.Diagnostics.ActivityKind.Internal))
                {
                    string output;
                    // A null, empty or whitespace root is rejected before the locator or file
                    // system is touched.
                    if (string.IsNullOrWhiteSpace(rootPath))
                    {
                        throw new ArgumentException("rootPath ist not allowed to be null or empty");
                    }

                    dataInformation = new List<SearchTableLocationInformation>();
                    // The result is used twice, once by Any and once by foreach, so the locator's
                    // sequence must be safe to enumerate more than once.
                    var dataDirectories = _dataFolderLocationAlgorithm.GetDirectories(rootPath);
                    if (dataDirectories.Any())
                    {
                        foreach (IDirectoryInfo directory in dataDirectories)
                        {
                            // The version is read from the database folder itself, for example
                            // Root/Cat/DataVersion containing "3".
                            var dataVersion = GetDataVersionFromFile(directory.FullName);
                            var directoryPath = directory;

                            if (dataVersion != DataVersionNotApplicable)
                            {
                                // With version 3, metadata is read from Root/Cat/3 instead of
                                // Root/Cat.
                                directoryPath = _fileSystem.DirectoryInfo.New(_fileSystem.Path.Combine(directory.FullName, dataVersion.ToString()));
                            }

                            // Each folder gets its own reader built with a no-op logger factory
                            // and an instrumentation source with empty names, so the reader's own
                            // logging is discarded.
                            var dbReader = new DatabaseInfoReader.DatabaseInfoReader(Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance, new InstrumentationSource("", "", ""));
                            var metaData = dbReader.ReadDatabaseinfo(directoryPath);
                            // The search table path is built from rootPath and the metadata's
                            // internal name, not from the folder name the locator returned.
                            if (TryGetSearchTablePath(rootPath, metaData.InternalName, dataVersion, lcid, out output, fileFormat))
                            {
                                var internalName = metaData.InternalName;
                                // The label for the requested lcid is used if present; otherwise
                                // the entry under key 0 is used, and the indexer throws if that
                                // key is also missing.
                                var catalogLabel = metaData.DatabaseLabel.TryGetValue(lcid, out string databaseLabel) ? databaseLabel : metaData.DatabaseLabel[0];

                                // If two folders report the same internal name, only the first one
                                // is kept.
                                if (!dataInformation.Exists(di => di.DatabaseInternalName == internalName))
                                {
                                    dataInformation.Add(new SearchTableLocationInformation { DatabaseInternalName = internalName, DatabaseLabel = catalogLabel, SearchTablePath = output });
                                }
                            }
                            else
                            {
                                // One missing table stops the loop. The out list keeps the entries
                                // added so far, but the method reports failure.
                                return false;
                            }
                        }

                        return true;
                    }
                    else
                    {
                        // Fallback for a root that holds one database directly: the version comes
                        // from the root's own DataVersion file, and the empty database name adds
                        // no folder segment.
                        var dataVersion = GetDataVersionFromFile(rootPath);
                        if (TryGetSearchTablePath(rootPath, "", dataVersion, lcid, out output, fileFormat))
                        {
                            dataInformation.Add(new SearchTableLocationInformation { DatabaseInternalName = "", DatabaseLabel = "", SearchTablePath = output });
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                _logger.UnhandledException(exception, nameof(TryGetSearchTablePaths));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(TryGetSearchTablePaths));
            }
        }

        /// <summary>
        /// Returns true and sets output to the first path that exists; otherwise it returns false
        /// and output stays empty.
        /// </summary>
        public bool TryGetSearchTablePath(string rootPath, string databaseLabel, int dataVersion, int lcid, out string output, SearchTableFileFormats fileFormat)
        {
            try
            {
                _logger.MethodCalled(nameof(TryGetSearchTablePath));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(TryGetSearchTablePath), System.Diagnostics.ActivityKind.Internal))
                {
                    string potentialFile = string.Empty;
                    output = string.Empty;
                    potentialFile = this.BuildPathToSearchTableFile(rootPath, databaseLabel, dataVersion, lcid, fileFormat);
                    if (!this._fileSystem.File.Exists(potentialFile))
                    {
                        // If the requested lcid has no file, the fixed locale 0x0809 is tried
                        // next, then locale 0. For example, with lcid 7 the order is
                        // SearchTable(7), then SearchTable(2057), then SearchTable(0).
                        potentialFile = this.BuildPathToSearchTableFile(rootPath, databaseLabel, dataVersion, 0x0809, fileFormat);
                        if (!this._fileSystem.File.Exists(potentialFile))
                        {
                            potentialFile = this.BuildPathToSearchTableFile(rootPath, databaseLabel, dataVersion, 0, fileFormat);
                            if (!this._fileSystem.File.Exists(potentialFile))
                            {
                                // Reached only when none of the three candidate files exists.
                                return false;
                            }
                            else
                            {
                                output = potentialFile;
                                return true;
                            }
                        }
                        else
                        {
                            output = potentialFile;
                            return true;
                        }
                    }
                    else
                    {
                        output = potentialFile;
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.UnhandledException(exception, nameof(TryGetSearchTablePath));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(TryGetSearchTablePath));
            }
        }

        /// <summary>
        /// Returns the integer stored in dataPath/DataVersion. It returns DataVersionNotApplicable
        /// (0) if the file is missing or its text does not parse.
        /// </summary>
        public int GetDataVersionFromFile(string dataPath)
        {
            try
            {
                _logger.MethodCalled(nameof(GetDataVersionFromFile));

                using (_instrumentationSource.ActivitySource.StartActivity(nameof(GetDataVersionFromFile), System.Diagnostics.ActivityKind.Internal))
                {
                    string dataVersionFilePath = this._fileSystem.Path.Combine(dataPath, "DataVersion");
                    // int.TryParse accepts leading and trailing whitespace, so a file containing
                    // "3" followed by a newline yields 3. ReadAllText runs only when the file
                    // exists.
                    if (this._fileSystem.File.Exists(dataVersionFilePath) && int.TryParse(this._fileSystem.File.ReadAllText(dataVersionFilePath), out this._dataVersion))
                    {
                        return _dataVersion;
                    }

                    return DataVersionNotApplicable;
                }
            }
            catch (Exception exception)
            {
                _logger.UnhandledException(exception, nameof(GetDataVersionFromFile));
                throw;
            }
            finally
            {
                _logger.MethodFinished(nameof(GetDataVersionFromFile));
            }
        }

        internal string BuildPathToSearchTableFile(string rootPath, string dataBaseLabel, int dataVersion, int lcid, SearchTableFileFormats fileFormat)
        {
            _logger.MethodCalled(nameof(BuildPathToSearchTableFile));

            try
            {
                var dataVersionString = dataVersion.ToString();
                // Version 0 becomes an empty segment, so the combined path has no version folder.
                if (dataVersion == 0)
                {
                    dataVersionString = string.Empty;
                }

                string fileExtension = string.Empty;
                // ZipFile adds .zip and XmlFile adds .xml; any other format gives a file name with
                // no extension.
                switch (fileFormat)
                {
                    case SearchTableFileFormats.ZipFile:
                        fileExtension = ".zip";
                        break;
                    case SearchTableFileFormats.XmlFile:
                        fileExtension = ".xml";
                        break;
                    default:
                        break;
                }

                var filename = string.Format("SearchTable({0})" + fileExtension, lcid);
                // For example, root R, label Cat, version 5, lcid 7 and ZipFile give
                // R/Cat/5/SearchTable(7).zip. With an empty label and version 0 this becomes
                // R/SearchTable(7).zip.
                return _fileSystem.Path.Combine(rootPath, dataBaseLabel, dataVersionString, filename);
            }
            finally
            {
                _logger.MethodFinished(nameof(BuildPathToSearchTableFile));
            }
        }
    }
}
