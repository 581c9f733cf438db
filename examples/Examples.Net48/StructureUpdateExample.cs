// The structure-update verb: the database structure update with its fixers, the LumSearch XML
// import and the repair-and-compact tool of the catalogue database layer (020).
using System;
using System.Data;
using System.IO;
using System.Linq;
using Structure;
using Structure.LumSearchDataAccess.XmlImporter;

namespace Examples
{
    internal static partial class Program
    {
        // Brings a catalogue database up to date (twice: the second run finds nothing to do),
        // imports a LumSearch XML into it and reads it back, then repairs and compacts it.
        private static int StructureUpdate(string path, string lumSearchXml)
        {
            // Each query opens its own DBA for the file with a DbaConnectionScope around it, so it
            // also runs while another DBA of this method is open. Rows are joined with "; " and
            // fields with "|". For example, two rows of two fields give "a|b; c|d", and no rows
            // give an empty string.
            string Query(string sql)
            {
                using (var dba = new DBA(path))
                using (new DbaConnectionScope(dba))
                using (DataTable table = dba.ExecuteDBQuery(sql))
                {
                    return string.Join("; ", table.Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));
                }
            }

            // The same two queries run before and after the update, so the output shows what the
            // update changed.
            const string status = "SELECT Property, [Value] FROM _DatabaseStatus WHERE Property IN ('IncrementalDatabaseVersion', 'MinRequiredDMTVersion')";
            const string data = "SELECT LampData.ColorTemp, Geometry.Shape3DID, Geometry.SizeY, Geometry.SizeZ FROM LampData, Geometry WHERE Geometry.Shape3DID = 32";
            Console.WriteLine($"before: {Query(status)}; lamp and triangle: {Query(data)}");

            var updater = new DatabaseStructureUpdater();
            updater.ProgressChanged += progress => Console.WriteLine($"absolute equipment fixer: {progress}");
            // The static switch is on only for this UpdateDatabase call and is reset right after.
            // It is therefore false for every DBA opened later in this method.
            DBA.RunAbsoluteEquipmentFixer = true;
            bool updated = updater.UpdateDatabase(path);
            DBA.RunAbsoluteEquipmentFixer = false;
            Console.WriteLine($"update: {updated}, errors: {updater.GetErrors().Count}");
            // Each error's user message is printed with its exception's message, if there is one.
            foreach (ErrorItem error in updater.GetErrors())
            {
                Console.WriteLine($"  {error.UserMessage} {error.Exception?.Message}");
            }
            Console.WriteLine($"after: {Query(status)}; lamp and triangle: {Query(data)}");
            Console.WriteLine($"lamp data: {Query("SELECT * FROM LampData")}");
            Console.WriteLine($"log: {Query("SELECT Description FROM _Logging")}");

            // Constructing a DBA with updateStructure runs the update once more. Its error count
            // and the _Logging row count are printed for comparison.
            using (var dba = new DBA(path, updateStructure: true))
            {
                Console.WriteLine($"second update (DBA with updateStructure): errors: {dba.ErrorsOnStructureUpdate.Count()}, log entries: {Query("SELECT COUNT(*) FROM _Logging")}");
            }

            // The importer is given the file path directly while no DBA of this method is open.
            new LumSearchXmlImporter { SourceFile = lumSearchXml, TargetFile = path }.ImportXml();
            using (var dba = new DBA(path))
            using (new DbaConnectionScope(dba))
            {
                // Query returns the ReplicationIDs as one "; "-joined string. RemoveEmptyEntries
                // makes an empty table give no groups instead of one empty ID.
                foreach (string replicationId in Query("SELECT ReplicationID FROM LS_AttributeGroup").Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var group = dba.LumsearchDataAccess.GetLocalizedGroupAttributeInitData(replicationId, false);
                    Console.WriteLine($"LumSearch group {replicationId}: {group.GroupDisplayName} ({string.Join(", ", group.Translations.Select(t => $"{t.Key}: {t.Value}"))})");
                    foreach (var attribute in group.Attributes)
                    {
                        Console.WriteLine($"  attribute {attribute.Id} {attribute.ReplicationId}: {attribute.LocalizedDisplayName}, {attribute.Type} ({string.Join(", ", attribute.Translations.Select(t => $"{t.Key}: {t.Value}"))})");
                    }
                }
            }

            // File size and article list are taken before the repair and printed next to the same
            // values after it.
            long before = new FileInfo(path).Length;
            string articles = Query("SELECT ID, InternalIdentifier FROM Article");
            using (var dba = new DBA(path))
            {
                dba.RepairAndCompactDatabase(TimeSpan.FromMinutes(1));
            }
            Console.WriteLine($"repair and compact: {before} -> {new FileInfo(path).Length} bytes; articles before: {articles}, after: {Query("SELECT ID, InternalIdentifier FROM Article")}");
            // The exit code follows only the first update: 0 when it returned true, else 2.
            return updated ? 0 : 2;
        }
    }
}
