/*
 * Removes the index named Content from LanguageDependentInfo when the schema shows that it exists.
 * One DBA created in the constructor serves both the check and the drop, opening and closing its
 * connection each time, and Dispose releases it. If the schema lookup throws, UpdateRequired
 * answers false, and FixIssue swallows any error from DROP INDEX.
 */
using System;

namespace Structure.FixTools
{
    public sealed class LdiContentIndexFixer : IIssueFixer, IDisposable
    {
        private readonly DBA _dba;

        public LdiContentIndexFixer(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
        }

        /// <summary>
        /// The path and template arguments are not read; the connection targets the database given
        /// to the constructor.
        /// </summary>
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            try
            {
                _dba.OpenDBConnection();
                _dba.ExecuteDBNonQuery("DROP INDEX Content ON LanguageDependentInfo;");
            }
            catch
            {
                // index doesn't exist, no further action for update
            }
            finally
            {
                _dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            try
            {
                return CheckIfIndexExists("Content", "LanguageDependentInfo");
            }
            catch
            {
                // table doesn't exist yet
                return false;
            }
        }

        private bool CheckIfIndexExists(string indexName, string tableName)
        {
            // The OLE DB Indexes restrictions are, in order, catalog, schema, index name, type and
            // table name; a null leaves that column unfiltered.
            string[] restrictions = { null, null, indexName, null, tableName };

            _dba.OpenDBConnection();
            using (var indexTable = _dba.OleDbConnection.GetSchema("Indexes", restrictions))
            {
                _dba.CloseDBConnection();
                return indexTable.Rows.Count > 0;
            }
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
