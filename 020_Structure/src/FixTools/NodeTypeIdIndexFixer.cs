/*
 * Creates an index named NodeTypeID on Node.NodeTypeID when the database has none with that name.
 * UpdateRequired queries the OLE DB "Indexes" schema through the DBA built in the constructor, and
 * FixIssue runs CREATE INDEX on that same DBA. FixIssue ignores its own path and connection
 * arguments.
 */
using Structure;
using StructureEnums;

namespace Structure.FixTools
{
    public sealed class NodeTypeIdIndexFixer : IIssueFixer, IDisposable
    {
        private readonly DBA _dba;

        /// <summary>
        /// This path, not the one passed to FixIssue, decides which database is indexed; Dispose
        /// releases the DBA.
        /// </summary>
        public NodeTypeIdIndexFixer(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            const string indexCommand = "CREATE INDEX NodeTypeID ON Node (NodeTypeID);";

            // Any failure, such as an index that already exists, is swallowed, and the connection
            // is closed either way.
            try
            {
                _dba.OpenDBConnection();
                _dba.ExecuteDBNonQuery(indexCommand);
            }
            catch
            {
            }
            finally
            {
                _dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // If the schema query throws, the fix is reported as not required.
            try
            {
                return !CheckIfIndexExists("NodeTypeID", "Node");
            }
            catch
            {
                return false;
            }
        }

        private bool CheckIfIndexExists(string indexName, string tableName)
        {
            // OLE DB index restrictions are ordered catalog, schema, index name, type and table
            // name, and null means no filter on that position.
            var restrictions = new[]
            {
                null,
                null,
                indexName,
                null,
                tableName
            };

            _dba.OpenDBConnection();

            using (var indexes = _dba.OleDbConnection.GetSchema("Indexes", restrictions))
            {
                _dba.CloseDBConnection();
                return indexes.Rows.Count > 0;
            }
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
