// Stands in for System.Data.OleDb.OleDbCommand, OleDbParameter and OleDbParameterCollection of the
// Jet/ACE OLE DB provider (Windows only): Jet SQL with positional ? parameters, run on SQLite.
namespace System.Data.OleDb;

using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

public sealed class OleDbCommand : IDisposable
{
    public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
    {
        this.CommandText = cmdText;
        this.Connection = connection;
        this.Transaction = transaction;
    }

    public string CommandText { get; set; }

    public OleDbConnection Connection { get; set; }

    public OleDbTransaction Transaction { get; set; }

    public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

    /// <summary>
    /// The rows an INSERT, UPDATE or DELETE affected; -1 for any other statement (SQLite would
    /// repeat the count of the last change). DDL that SQLite cannot run in place rebuilds its table.
    /// </summary>
    public int ExecuteNonQuery()
    {
        if (JetTableRebuild.TryRun(this.Connection, this.Transaction, this.CommandText))
            return -1;

        using (SqliteCommand command = this.CreateSqliteCommand())
        {
            int count = command.ExecuteNonQuery();
            return Regex.IsMatch(this.CommandText, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase) ? count : -1;
        }
    }

    public void Dispose()
    {
    }

    internal SqliteCommand CreateSqliteCommand()
    {
        SqliteCommand command = this.Connection.Inner.CreateCommand();
        command.CommandText = JetSql.Translate(this.CommandText);
        command.Transaction = this.Transaction?.Inner;
        for (int i = 0; i < this.Parameters.Items.Count; i++)
        {
            object value = this.Parameters.Items[i].Value;
            // Enumerations are bound as their number.
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));

            // Jet converts a value to the parameter's type: a text to a date in the current culture.
            OleDbType type = this.Parameters.Items[i].OleDbType;
            if (value is string text && (type == OleDbType.Date || type == OleDbType.DBDate || type == OleDbType.DBTimeStamp))
                value = Convert.ToDateTime(text, CultureInfo.CurrentCulture);

            // JetSql numbers the ? markers in the order they stand in the text.
            command.Parameters.Add(new SqliteParameter("@p" + (i + 1), value ?? DBNull.Value));
        }

        return command;
    }
}

public sealed class OleDbParameter
{
    public OleDbParameter(string name, OleDbType dataType)
    {
        this.ParameterName = name;
        this.OleDbType = dataType;
    }

    public string ParameterName { get; set; }

    public OleDbType OleDbType { get; set; }

    public object Value { get; set; }
}

public sealed class OleDbParameterCollection
{
    internal List<OleDbParameter> Items { get; } = new List<OleDbParameter>();

    public OleDbParameter Add(OleDbParameter value)
    {
        this.Items.Add(value);
        return value;
    }
}
