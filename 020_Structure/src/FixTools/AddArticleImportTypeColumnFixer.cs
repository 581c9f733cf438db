/*
 * Adds the text column ImportType to the Article table when a probe query shows it is missing. The
 * DBA is built in the constructor and reused by UpdateRequired and FixIssue, each of which opens
 * and closes the connection itself. Dispose releases it afterwards.
 */
using System;
using System.Linq;

namespace Structure.FixTools
{
    internal sealed class AddArticleImportTypeColumnFixer: IIssueFixer, IDisposable
    {
        private DBA _dba;
        public AddArticleImportTypeColumnFixer(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            // connectionstring has to be valid by now, because otherwise the file wouldn't have been parsed
            _dba.OpenDBConnection();
            // There is no error handling here, so a failing ALTER propagates to the caller.
            _dba.ExecuteDBNonQuery("ALTER TABLE Article ADD COLUMN `ImportType` TEXT");
            _dba.CloseDBConnection();
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            _dba.OpenDBConnection();
            var dba = !DoesColumnExistWithinTable("ImportType");
            _dba.CloseDBConnection();

            return dba;
        }

        private bool DoesColumnExistWithinTable(string columnName)
        {
            // Only the column names of the result are inspected, and TOP 1 keeps the rows read to
            // at most one.
            using (var dataTable = _dba.ExecuteDBQuery("SELECT TOP 1 * FROM Article"))
            {
                return dataTable.Columns.Contains(columnName);
            }
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
