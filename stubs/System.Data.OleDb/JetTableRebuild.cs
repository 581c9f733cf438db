// Part of the stand-in for the Jet/ACE OLE DB provider (Windows only): the Jet DDL that SQLite
// cannot run in place (ALTER COLUMN, ADD/DROP CONSTRAINT of a primary key) is carried out by
// building the table anew with its rows, foreign keys and indexes.
namespace System.Data.OleDb;

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

internal static class JetTableRebuild
{
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    private const string Name = @"(\[[^\]]+\]|`[^`]+`|\w+)";

    private static readonly Regex Statement = new Regex(@"^\s*ALTER\s+TABLE\s+" + Name + @"\s+(ALTER\s+COLUMN|DROP\s+CONSTRAINT|ADD\s+CONSTRAINT)\s+(.*?)\s*;?\s*$", Options);

    private static readonly Regex ColumnType = new Regex(@"^" + Name + @"\s+(\w+(?:\s*\([^)]*\))?)", Options);

    private static readonly Regex PrimaryKey = new Regex(@"^" + Name + @"\s+PRIMARY\s+KEY\s*\((.*)\)", Options);

    /// <summary>
    /// Runs the statement when it is one of these forms; false for any other statement.
    /// </summary>
    internal static bool TryRun(OleDbConnection connection, OleDbTransaction transaction, string jetSql)
    {
        Match statement = Statement.Match(jetSql);
        if (!statement.Success)
            return false;

        string table = Bare(statement.Groups[1].Value);
        string operation = Regex.Replace(statement.Groups[2].Value, @"\s+", " ").ToUpperInvariant();
        string rest = statement.Groups[3].Value;

        // A missing table, like every other failure in this method, throws
        // InvalidOperationException here, where the real provider throws OleDbException.
        List<DataRow> columns = connection.Pragma("table_info", table);
        if (columns.Count == 0)
            throw new InvalidOperationException($"The table '{table}' does not exist.");

        DataTable keys = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, table });
        string keyName = keys.Rows.Count > 0 ? (string)keys.Rows[0]["PK_NAME"] : null;
        List<string> keyColumns = keys.Rows.Cast<DataRow>().Select(row => (string)row["COLUMN_NAME"]).ToList();
        Dictionary<string, string> types = columns.ToDictionary(row => (string)row["name"], row => (string)row["type"], StringComparer.OrdinalIgnoreCase);

        switch (operation)
        {
            case "ALTER COLUMN":
                Match column = ColumnType.Match(rest);
                string columnName = Bare(column.Groups[1].Value);
                if (!column.Success || !types.ContainsKey(columnName))
                    throw new InvalidOperationException($"Cannot alter '{rest}' of table '{table}'.");

                types[columnName] = column.Groups[2].Value;
                break;
            case "DROP CONSTRAINT":
                // Only the primary key's name is accepted, so dropping a named foreign key or
                // unique constraint, which Jet allows, throws here.
                if (!string.Equals(Bare(rest), keyName, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException($"The table '{table}' has no constraint '{rest}'.");

                keyName = null;
                keyColumns.Clear();
                break;
            // Only a PRIMARY KEY can be added in this stub; the Jet CONSTRAINT clause also takes
            // UNIQUE and FOREIGN KEY, and those forms throw here.
            default:
                Match key = PrimaryKey.Match(rest);
                if (!key.Success || keyName != null)
                    throw new InvalidOperationException($"Cannot add the constraint '{rest}' to table '{table}'.");

                keyName = Bare(key.Groups[1].Value);
                keyColumns = JetSql.SplitTopLevel(key.Groups[2].Value).Select(Bare).ToList();
                break;
        }

        List<string> definitions = columns.Select(row => Definition(row, types[(string)row["name"]])).ToList();
        if (keyColumns.Count > 0)
            definitions.Add($"CONSTRAINT [{keyName}] PRIMARY KEY ({string.Join(", ", keyColumns.Select(name => "[" + name + "]"))})");

        definitions.AddRange(connection.Pragma("foreign_key_list", table).Select(row => $"FOREIGN KEY ([{row["from"]}]) REFERENCES [{row["table"]}] ([{row["to"]}])"));

        string names = string.Join(", ", types.Keys.Select(name => "[" + name + "]"));
        List<string> sql = new List<string>
        {
            $"CREATE TABLE [{table}_rebuilt] ({string.Join(", ", definitions)})",
            $"INSERT INTO [{table}_rebuilt] ({names}) SELECT {names} FROM [{table}]",
            $"DROP TABLE [{table}]",
            $"ALTER TABLE [{table}_rebuilt] RENAME TO [{table}]",
        };

        using (SqliteCommand command = connection.Inner.CreateCommand())
        {
            command.Transaction = transaction?.Inner;
            command.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'index' AND sql IS NOT NULL AND tbl_name = ?";
            command.Parameters.Add(new SqliteParameter { Value = table });
            using (SqliteDataReader indexes = command.ExecuteReader())
            {
                while (indexes.Read())
                {
                    sql.Add(indexes.GetString(0));
                }
            }

            command.Parameters.Clear();
            command.CommandText = string.Join(";\n", sql);
            command.ExecuteNonQuery();
        }

        return true;
    }

    private static string Definition(DataRow column, string type)
    {
        string definition = $"[{column["name"]}] {type}";
        if (Convert.ToInt64(column["notnull"]) != 0)
            definition += " NOT NULL";

        if (column["dflt_value"] != DBNull.Value)
            definition += " DEFAULT " + column["dflt_value"];

        return definition + JetTypes.Collation(type);
    }

    private static string Bare(string name)
        => name.Trim().Trim('[', ']', '`');
}
