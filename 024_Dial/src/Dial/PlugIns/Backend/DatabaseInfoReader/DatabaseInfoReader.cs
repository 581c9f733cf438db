/*
 * Reads the DatabaseInfo.json file from a directory and picks its label for a requested language
 * id. ReadDatabaseinfo locates the file among the directory's files, deserializes it with
 * Newtonsoft.Json and accepts it only when DatabaseLabel has entries. GetTranslatedDatabaseLabel
 * then looks up the label by id, with fallbacks. Both methods wrap their work in a telemetry
 * activity with entry and exit logging, and log and rethrow any exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Models.Exceptions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SearchTableWorksModel;

namespace Dial.PlugIns.Backend.DatabaseInfoReader;

public class DatabaseInfoReader
{
    private InstrumentationSource _instrumentationSource;

    private readonly ILogger<DatabaseInfoReader> _logger;

    public DatabaseInfoReader(ILoggerFactory loggerFactory, InstrumentationSource instrumentationSource)
    {
        _instrumentationSource = instrumentationSource;
        _logger = loggerFactory.CreateLogger<DatabaseInfoReader>();
    }
    public static readonly string DatabaseInfoFileName = "DatabaseInfo.json";
    public DatabaseInfo ReadDatabaseinfo(IDirectoryInfo directory)
    {
        try
        {
            CommonLogMessages.MethodCalled(_logger, nameof(ReadDatabaseinfo));
            using var activity = _instrumentationSource.ActivitySource.StartActivity(nameof(ReadDatabaseinfo), ActivityKind.Internal);
            // The name comparison is exact and case-sensitive, and GetFiles without arguments
            // lists only the top-level files; when nothing matches, FileNotFoundException is
            // thrown.
            var file = directory.GetFiles().FirstOrDefault(f => f.Name == DatabaseInfoFileName) ?? throw new FileNotFoundException("Could not find " + DatabaseInfoFileName + " in directory " + directory.FullName);
            using var sr = file.OpenText();
            var info = JsonConvert.DeserializeObject<DatabaseInfo>(sr.ReadToEnd());
            // A null result, a null label dictionary or an empty one all lead to
            // JsonInvalidException.
            if ((info?.DatabaseLabel is not null) && info.DatabaseLabel.Any())
            {
                return info;
            }
            throw new JsonInvalidException("The database info file in " + directory.FullName + " contains no valid database info");
        }
        catch (Exception ex)
        {
            CommonLogMessages.UnhandledException(_logger, ex, nameof(ReadDatabaseinfo));
            throw;
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, nameof(ReadDatabaseinfo));
        }
    }

    public string GetTranslatedDatabaseLabel(DatabaseInfo info, int lcid)
    {
        try
        {
            CommonLogMessages.MethodCalled(_logger, nameof(GetTranslatedDatabaseLabel));
            using var activity = _instrumentationSource.ActivitySource.StartActivity(nameof(GetTranslatedDatabaseLabel), ActivityKind.Internal);
            // Tries the requested id, then 2057, then key 0. When key 0 is also absent, the
            // indexer throws KeyNotFoundException, which is logged and rethrown.
            if (info.DatabaseLabel.TryGetValue(lcid, out string? value))
            {
                return value;
            }
            else if (info.DatabaseLabel.TryGetValue(2057, out string? def))
            {
                return def;
            }
            else
            {
                return info.DatabaseLabel[0];
            }
        }
        catch (Exception ex)
        {
            CommonLogMessages.UnhandledException(_logger, ex, nameof(GetTranslatedDatabaseLabel));
            throw;
        }
        finally
        {
            CommonLogMessages.MethodFinished(_logger, nameof(GetTranslatedDatabaseLabel));
        }
    }
}
