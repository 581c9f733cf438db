/*
 * Creates a unique index named Content on TableName.Content when the database has no index with
 * that name. UpdateRequired checks the OLE DB "Indexes" schema through the DBA built in the
 * constructor, and FixIssue runs CREATE UNIQUE INDEX on that same DBA, ignoring its own path and
 * connection arguments.
 */
using Structure;
using StructureEnums;

namespace Structure.FixTools
{
    public sealed class TableNameContentIndexFixer : IIssueFixer, IDisposable
    {
        private readonly DBA _dba;

        /// <summary>
        /// This path, not the one passed to FixIssue, decides which database is changed; Dispose
        /// releases the DBA.
        /// </summary>
        public TableNameContentIndexFixer(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            const string indexCommand = "CREATE UNIQUE INDEX Content ON TableName (Content);";

            // Failures are swallowed, such as an existing index or duplicate Content values that a
            // unique index cannot accept, and the connection is closed either way.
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
                return !CheckIfIndexExists("Content", "TableName");
            }
            catch
            {
                return false;
            }
        }

        private bool CheckIfIndexExists(string indexName, string tableName)
        {
            // OLE DB index restrictions are ordered catalog, schema, index name, type and table
            // name, and null leaves that position unfiltered.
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
