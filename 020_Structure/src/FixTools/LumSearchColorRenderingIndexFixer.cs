/*
 * Moves the values of attribute 1293 in LS_AttributeValues from MinValue into SingleValue, then
 * clears MinValue and MaxValue. The connection is closed in finally and disposed by the using
 * block, and exceptions reach the caller.
 */
using System.Data;

namespace Structure.FixTools
{
    internal sealed class LumSearchColorRenderingIndexFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate)) return;

            using (DBA dbWriter = new(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    dbWriter.OpenDBConnection();

                    // Must run before the clearing update. A row with MinValue 80 and SingleValue
                    // null gets SingleValue 80, while a row that already has a SingleValue keeps
                    // it.
                    dbWriter.ExecuteDBNonQuery("UPDATE LS_AttributeValues SET  SingleValue = MinValue WHERE AttributeID = 1293 AND SingleValue IS NULL", null, false);
                    dbWriter.ExecuteDBNonQuery("UPDATE LS_AttributeValues SET  MinValue = null,  MaxValue = null WHERE AttributeID = 1293", null, false);
                }
                finally
                {
                    if (dbWriter.State == ConnectionState.Open)
                        dbWriter.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            //prior to 3.9.0.0 there was an error within SQL statement
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.0.0");
        }
    }
}
