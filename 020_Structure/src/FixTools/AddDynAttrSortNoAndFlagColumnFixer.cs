/*
 * Adds the Flag (BIT) and SortNo (INTEGER) columns to DA_Category, each only when a probe query
 * shows it is missing. FixIssue creates its own DBA and runs both checks and alters inside one
 * DbaConnectionScope. UpdateRequired only compares versions and needs no database.
 */
using System;
using System.Linq;

namespace Structure.FixTools
{
    internal sealed class AddDynAttrSortNoAndFlagColumnFixer : IIssueFixer, IDisposable
    {
        /// <summary>
        /// Stays null until FixIssue runs, which is why Dispose uses a null-conditional call.
        /// </summary>
        private DBA _dba;

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            using (new DbaConnectionScope(_dba))
            {
                // Each column is checked on its own, so a database that already has one column
                // only gets the other, and a rerun adds nothing.
                if (!IsFlagColumnExists())
                    _dba.ExecuteDBNonQuery("ALTER TABLE DA_Category ADD COLUMN `Flag` BIT");
                if (!IsSortNumberColumnExists())
                    _dba.ExecuteDBNonQuery("ALTER TABLE DA_Category ADD COLUMN `SortNo` INTEGER");
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // Delegated to Helper.IsSecondVersionBigger with the last-opened version and 3.9.1.0.
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.1.0");
        }

        private bool IsFlagColumnExists()
        {
            return IsColumnExistsWithinTable("Flag");
        }

        private bool IsSortNumberColumnExists()
        {
            return IsColumnExistsWithinTable("SortNo");
        }

        private bool IsColumnExistsWithinTable(string columnName)
        {
            // Column names come from the returned table, and TOP 1 limits the rows read.
            using (var dataTable = _dba.ExecuteDBQuery("SELECT TOP 1 * FROM DA_Category"))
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
