/*
 * Clears ZVEI and UtilityFrequency values in LampData that consist of exactly two double-quote
 * characters, setting them to an empty string. Both updates run inside one DbaConnectionScope, and
 * any failure propagates to the caller.
 */
namespace Structure.FixTools
{
    internal sealed class CleanLampTableFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dbaTemp = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                using (var scope = new DbaConnectionScope(dbaTemp))
                {
                    // The C# literal '\"\"' becomes the SQL literal '""', so only values equal to
                    // two quote characters match; longer values that contain quotes are left
                    // alone.
                    const string cleanLampTableQuery = "UPDATE LampData SET ZVEI = '' WHERE ZVEI = '\"\"'";
                    scope.Dba.ExecuteDBNonQuery(cleanLampTableQuery);

                    const string cleanLampTableQuery2 = "UPDATE LampData SET UtilityFrequency = '' WHERE UtilityFrequency = '\"\"'";
                    scope.Dba.ExecuteDBNonQuery(cleanLampTableQuery2);
                }
            }                
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // Delegated to Helper.IsSecondVersionBigger with the last-opened version and 3.9.0.0.
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.0.0");
        }
    }
}
