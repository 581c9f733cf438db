/*
 * Makes sure LampData has an IsReusableLed text column: it adds the column when it is missing and
 * otherwise clears every value other than '1'. Whether the column exists is read from the column
 * set of a TOP 1 query on the same connection. No transaction is used.
 */
using System;

namespace Structure.FixTools
{
    internal sealed class LampDataTableFixer : IIssueFixer, IDisposable
    {
        DBA _dba;
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            _dba.OpenDBConnection();
            if (!ColumnExistsWithinTable("IsReusableLed"))
            {
                _dba.ExecuteDBNonQuery("ALTER TABLE LampData ADD COLUMN `IsReusableLed` VarChar(255)");
            }
            else
            {
                // A SQL comparison with NULL is never true, so rows that are already null are left
                // as they are; for example, '0' becomes null while '1' stays.
                _dba.ExecuteDBNonQuery("UPDATE LampData SET IsReusableLed = null WHERE IsReusableLed <> '1'");
            }
            _dba.CloseDBConnection();
        }

        private bool ColumnExistsWithinTable(string columnName)
        {
            using (var dt = _dba.ExecuteDBQuery("SELECT TOP 1 * FROM LampData"))
            {
                return dt.Columns.Contains(columnName);
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.10.10.0");
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
