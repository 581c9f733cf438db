/*
 * Adds the ProductPart and SearchCategory VarChar(255) columns to DA_Attributes, each only when a
 * probe query shows it is absent. The DBA is created inside FixIssue and used within one
 * DbaConnectionScope for both checks and both alters. UpdateRequired decides from version
 * information alone.
 */
using System;
using System.Linq;

namespace Structure.FixTools
{
    internal sealed class AddSearchTableColumns : IIssueFixer, IDisposable
    {
        /// <summary>
        /// Assigned only in FixIssue; before that Dispose finds null and does nothing.
        /// </summary>
        private DBA _dba;

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            using (new DbaConnectionScope(_dba))
            {
                // Checking per column lets a partially updated table receive just the missing
                // column, so running the fixer twice adds nothing.
                if (!IsProductPartColumnExists())
                    _dba.ExecuteDBNonQuery("ALTER TABLE DA_Attributes ADD COLUMN `ProductPart` VarChar(255)");
                if (!IsSearchCategoryColumnExists())
                    _dba.ExecuteDBNonQuery("ALTER TABLE DA_Attributes ADD COLUMN `SearchCategory` VarChar(255)");
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // Delegated to Helper.IsSecondVersionBigger with the last-opened version and 3.9.1.0.
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.1.0");
        }

        private bool IsProductPartColumnExists()
        {
            return IsColumnExistsWithinTable("ProductPart");
        }

        private bool IsSearchCategoryColumnExists()
        {
            return IsColumnExistsWithinTable("SearchCategory");
        }

        private bool IsColumnExistsWithinTable(string columnName)
        {
            // Existence is read from the column set of the result, not from the row data; TOP 1
            // caps the rows fetched at one.
            using (var dataTable = _dba.ExecuteDBQuery("SELECT TOP 1 * FROM DA_Attributes"))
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
