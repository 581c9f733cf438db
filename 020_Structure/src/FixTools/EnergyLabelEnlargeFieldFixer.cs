/*
 * Widens the EnergyLabel column of LampData to a 255-character text field in an existing database
 * file, inside a transaction on one connection. A missing or empty path ends the call without
 * touching anything. A failure is rolled back and added to the shared error list rather than
 * thrown, so the caller keeps running. UpdateRequired decides whether to run from the version
 * string the database was last opened with.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Structure.FixTools
{
    public sealed class EnergyLabelEnlargeFieldFixer : IIssueFixer
    {
        /// <summary>
        /// Shared with the caller and only appended to here, so errors from several fixers can
        /// collect in one list.
        /// </summary>
        private readonly List<ErrorItem> _errors;
        private string _pathToDatabase;

        public EnergyLabelEnlargeFieldFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
                return;

            _pathToDatabase = pathToDatabaseToUpdate;
            using (var dba = new DBA(_pathToDatabase, false, connectionStringTemplate))
            {
                try
                {
                    dba.OpenDBConnection();
                    dba.BeginTransaction();

                    dba.ExecuteDBNonQuery(@"ALTER TABLE LampData ALTER COLUMN EnergyLabel TEXT(255);", null, true);
                }
                catch (Exception exc)
                {
                    dba.RollBackTransaction();
                    _errors.Add(new ErrorItem(exc, "Exception occured in EnergyLabelEnlargeFieldFixer"));
                }
                finally
                {
                    // Runs after success and after a rollback alike; the connection is closed only
                    // if it is still open.
                    dba.EndTransaction();
                    if (dba.State == ConnectionState.Open)
                    {
                        dba.CloseDBConnection();
                    }
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            if (!Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.8.3.0"))
                return false;
            if (Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.8.1.0"))
                return false;
            return true;
        }
    }
}
