/*
 * Creates an index named ArticleNodeId on the ArticleNodeId column of
 * ArticleAccessoryModifications when the OLE DB schema metadata reports no such index on that
 * table. The constructor builds one DBA, which both methods open and close around their work.
 * FixIssue only closes the connection and leaves disposal to Dispose, so the object can still be
 * queried afterwards.
 */
using System;

namespace Structure.FixTools
{
    public sealed class ArticleAccessoryModificationsArticleNodeIdIndexFixer : IIssueFixer, IDisposable
    {
        readonly DBA _dba;

        public ArticleAccessoryModificationsArticleNodeIdIndexFixer(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
        }
        
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            try
            {
                _dba.OpenDBConnection();
                // Any exception is swallowed, and finally still closes the connection.
                _dba.ExecuteDBNonQuery("CREATE INDEX ArticleNodeId ON ArticleAccessoryModifications (ArticleNodeId);");
            }
            catch
            {
                // ignored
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
                return !CheckIfIndexExists("ArticleNodeId", "ArticleAccessoryModifications");
            }
            catch
            {
                // A failing schema lookup is treated as no update required.
                return false;
            }
        }

        private bool CheckIfIndexExists(string indexName, string tableName)
        {
            // The OLE DB Indexes collection takes restrictions in the order catalog, schema, index
            // name, type and table name; the null entries leave those positions unfiltered.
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
                // The rows are already loaded into the table, so closing here does not change the
                // count.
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
