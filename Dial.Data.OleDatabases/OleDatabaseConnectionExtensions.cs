/*
 * Extension methods that wrap a SQL text and its parameters in a command on the connection's
 * reference, run it, and dispose the command right after.
 */
namespace Dial.Data.OleDatabases;

using System.Data;

/// <summary>
/// Runs commands on a connection, inside its pending transaction when asked.
/// </summary>
public static class OleDatabaseConnectionExtensions
{
    public static DataTable ExecuteDbQuery(this OleDatabaseConnection connection, string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
    {
        using (OleDatabaseCommand command = CreateCommand(connection, sqlQuery, parameters, transaction))
        {
            return command.ExecuteQuery();
        }
    }

    public static int ExecuteDbNonQuery(this OleDatabaseConnection connection, string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
    {
        using (OleDatabaseCommand command = CreateCommand(connection, sqlQuery, parameters, transaction))
        {
            return command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// With transaction false the command gets null and runs outside the pending transaction, even
    /// if one is open.
    /// </summary>
    private static OleDatabaseCommand CreateCommand(OleDatabaseConnection connection, string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        => new OleDatabaseCommand(connection.Reference, sqlQuery, parameters, transaction ? connection.Transaction : null);
}
