/*
 * Opens the database at the given path on each call, reads the Value of the _DatabaseStatus row
 * whose Property is DBTimestamp, and returns it as a long.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Dial.Catalogues.UpdateDetection;
using Dial.Data.OleDatabases;

namespace Dial.Catalogues.Updater
{
    /// <summary>
    /// Reads the DBTimestamp status value of a catalogue database file for update detection.
    /// </summary>
    internal class DatabaseMetadataReader : IDatabaseMetadataReader
    {
        private readonly string _databasePath;

        public DatabaseMetadataReader(string databasePath)
        {
            _databasePath = databasePath;
        }

        public long GetTimestamp()
        {
            var connection = new OleDatabaseConnection(_databasePath, string.Empty);
            connection.Open();
            try
            {
                var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new OleDatabaseCommandParameter("PropertyName:", OleDbType.VarChar, "DBTimestamp")
                };
                // The command is declared with using inside the try, so it is disposed before the
                // finally block closes the connection.
                using var command = new OleDatabaseCommand(connection.Reference,
                    "SELECT [Value] FROM [_DatabaseStatus] WHERE ([_DatabaseStatus].[Property] = [PropertyName:]);", parameters);
                var result = (DataTable)command.Execute();
                // With no matching row Rows[0] throws, and a null Value cannot be converted to a
                // long; in both cases the finally block still closes the connection.
                return Convert.ToInt64(result.Rows[0]["Value"]);
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
