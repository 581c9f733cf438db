/*
 * Stamps every Article row whose LastModified is null with the current UTC time. One parameter
 * carries the time, so all such rows get the same value, and rows that already have a date keep
 * it.
 */
using System;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    internal sealed class LastModifiedSetFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                using (var scope = new DbaConnectionScope(dba))
                {
                    // The time is taken once, when the collection is built, and passed with the
                    // DBDate type.
                    var dbParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter("ModifiedData:", OleDbType.DBDate, DateTime.UtcNow)
                    };

                    scope.Dba.ExecuteDBNonQuery("UPDATE Article SET LastModified = [ModifiedData:] WHERE LastModified is null", dbParams);
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            if (!Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.0.0"))
                return false;

            return true;
        }
    }
}
