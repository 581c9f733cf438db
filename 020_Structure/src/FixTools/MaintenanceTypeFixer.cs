/*
 * Adds an INTEGER column named MaintenanceType to LampData when the table does not have it yet, so
 * repeated runs leave the schema unchanged.
 */
using System.Data;

namespace Structure.FixTools
{
    /// <summary>
    /// Implements <see cref="IIssueFixer"/> interface to provide postproc action.
    /// </summary>
    internal sealed class MaintenanceTypeFixer : IIssueFixer
    {
        //can't be readonly because of parameter
        private DBA _dba;

        /// <summary>
        /// A new DBA is created on every call. The column check reads through _dba while the
        /// connection scope is open, and the ALTER runs through the scope's Dba.
        /// </summary>
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);

            using (DbaConnectionScope connection = new(_dba))
            {
                if (!IsMaintenanceTypeColumnExists())
                    connection.Dba.ExecuteDBNonQuery("ALTER TABLE LampData ADD COLUMN `MaintenanceType` INTEGER", null, false);
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            //version prior 3.9.1.0 did not had possiblity to store data at all
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.1.0");
        }

        private bool IsMaintenanceTypeColumnExists()
        {
            return IsColumnExistsWithinTable("MaintenanceType");
        }

        private bool IsColumnExistsWithinTable(string columnName)
        {
            // Only the column names of the result are inspected; TOP 1 limits the read to at most
            // one row.
            using (DataTable columns = _dba.ExecuteDBQuery("SELECT TOP 1 * FROM LampData", null, false))
            {
                return columns.Columns.Contains(columnName);
            }
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
