/*
 * Adds an index on the ID column of AccessoryCombinations when the schema metadata shows none is
 * present. One DBA is created in the constructor and shared by both methods. UpdateRequired
 * queries the OLE DB "Indexes" schema through it, while FixIssue runs CREATE INDEX and then
 * disposes it, so UpdateRequired has to be called first.
 */
using System;

namespace Structure.FixTools
{
    public sealed class AccessoryCombinationsIdIndexFixer : IIssueFixer, IDisposable
    {
        readonly DBA _dba;

        public AccessoryCombinationsIdIndexFixer(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
        }
        
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            try
            {
                _dba.OpenDBConnection();
                // Any exception here is swallowed; finally still closes the connection and
                // disposes the DBA.
                _dba.ExecuteDBNonQuery("CREATE INDEX Id ON AccessoryCombinations (ID);");
            }
            catch
            {
                // ignored
            }
            finally
            {
                _dba.CloseDBConnection();
                _dba.Dispose();
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            try
            {
                return !CheckIfIndexExists("ID", "AccessoryCombinations");
            }
            catch
            {
                // A failed schema lookup is reported as no update required.
                return false;
            }
        }

        private bool CheckIfIndexExists(string indexName, string tableName)
        {
            // OLE DB Indexes restrictions are ordered catalog, schema, index name, type and table
            // name, so only the third and fifth entries filter.
            var restrictions = new string[]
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
                // The schema table is already filled, so the connection can close before its rows
                // are counted.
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
