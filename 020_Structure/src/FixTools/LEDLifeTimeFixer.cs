/*
 * Sets LifeTime to 50 on every LampData row whose IsAbsolutePhotometry is 1, inside one
 * transaction that is rolled back and rethrown on failure. The DBA is kept in a field so Dispose
 * can release it after FixIssue.
 */
using System;
using Dial.Data.OleDatabases;

namespace Structure.FixTools {
    internal sealed class LEDLifeTimeFixer : IIssueFixer, IDisposable
    {
        DBA _dba;
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            try
            {
                _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);

                _dba.OpenDBConnection();
                _dba.BeginTransaction();
                string dbCommand = "UPDATE LampData SET LifeTime = 50 WHERE IsAbsolutePhotometry = 1;";
                // The parameter collection is empty because the statement has no placeholders.
                var dbParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                _dba.ExecuteDBNonQuery(dbCommand, dbParams, true);
                _dba.EndTransaction();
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
        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // True when the previous database version is 21 or lower; for example, 21 gives true
            // and 22 gives false.
            if (21 >= versionInformation.PreviousDatabaseVersion)
                return true;

            return false;
        }
        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
