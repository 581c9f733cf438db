/*
 * Clears every value of LampData.IsReusableLed when that column exists, in one transaction that is
 * rolled back and rethrown on failure; a database without the column is left untouched. Unlike
 * LampDataTableFixer, it never adds the column and does not keep '1' values.
 */
using System;

namespace Structure.FixTools
{
    internal sealed class LampDataTablePreparationFixer : IIssueFixer, IDisposable
    {
        DBA _dba;
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            try
            {
                _dba.OpenDBConnection();
                // Whether the column exists is judged from the columns returned by a TOP 1 query.
                if (ColumnExistsWithinTable("IsReusableLed"))
                {
                    _dba.BeginTransaction();
                    _dba.ExecuteDBNonQuery("UPDATE LampData SET IsReusableLed = null;", null, true);
                    _dba.EndTransaction();
                }
            }
            catch
            {
                _dba.RollBackTransaction();
                throw;
            }
            finally
            {
                _dba.CloseDBConnection();
            }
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
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.11.0.0");
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
