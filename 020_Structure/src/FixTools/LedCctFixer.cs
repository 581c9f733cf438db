/*
 * Sets ColorTemp to 3000 on every LampData row where it is null, in one transaction that is rolled
 * back and rethrown on failure. Rows with any value, including 0, keep it.
 */
namespace Structure.FixTools
{
    internal sealed class LedCctFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    dba.OpenDBConnection();
                    dba.BeginTransaction();
                    dba.ExecuteDBNonQuery("UPDATE LampData SET ColorTemp = 3000 WHERE ColorTemp IS NULL;", null, true);
                    dba.EndTransaction();
                }
                catch
                {
                    dba.RollBackTransaction();
                    throw;
                }
                finally
                {
                    dba.CloseDBConnection();
                }

            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            if (!Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.11.2.0"))
                return false;

            return true;
        }
    }
}
