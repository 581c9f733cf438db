/*
 * Makes sure the ProductType table holds rows with ID 0, 1 and 2 for language ID 1033, labelled
 * "-", "Indoor" and "Outdoor". Each ID is queried and is inserted only when no row exists;
 * existing rows, even with other labels, are never changed. The fix runs when the previous
 * database version is below 29.
 */
using System.Data;
using StructureEnums;

namespace Structure.FixTools
{
    public sealed class ProductTypeFixer : IIssueFixer, IDisposable
    {
        private const string Label0 = "-";
        private const string Label1 = "Indoor";
        private const string Label2 = "Outdoor";
        private const string DataTable = "ProductType";
        private const int LanguageId = 1033;

        /// <summary>
        /// Created in FixIssue rather than in the constructor, so Dispose has nothing to release
        /// before the first FixIssue, and a second call replaces the field.
        /// </summary>
        private DBA _dba;

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            _dba.OpenDBConnection();
            var sqlCommand = string.Empty;
            // Each pass builds both the existence query and the insert statement for the current
            // ID.
            for (var id = 0; id < 3; id++)
            {
                var sqlQuery =
                    $"Select * from  {DataTable} where ID = {id} and LanguageID = {LanguageId}";

                if (id == 0)
                {
                    sqlCommand =
                        $"Insert into {DataTable} (ID, LanguageID, Label) values ({id}, {LanguageId}, '{Label0}') ";
                }

                if (id == 1)
                {
                    sqlCommand =
                        $"Insert into {DataTable} (ID, LanguageID, Label) values ({id}, {LanguageId}, '{Label1}') ";
                }

                if (id == 2)
                {
                    sqlCommand =
                        $"Insert into {DataTable} (ID, LanguageID, Label) values ({id}, {LanguageId}, '{Label2}') ";
                }

                using (var existingTable = _dba.ExecuteDBQuery(sqlQuery))
                {
                    // Every cell is collected, but only the count matters: zero means no row
                    // exists for this ID and language.
                    var existingValues = new List<string>();
                    foreach (DataRow row in existingTable.Rows)
                    {
                        foreach (DataColumn col in existingTable.Columns)
                        {
                            existingValues.Add(row[col].ToString());
                        }
                    }

                    if (existingValues.Count == 0)
                    {
                        _dba.ExecuteDBNonQuery(sqlCommand);
                    }
                }
            }

            _dba.CloseDBConnection();
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // Example: a previous version of 28 returns true, while 29 returns false.
            return 29 > versionInformation.PreviousDatabaseVersion;
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
