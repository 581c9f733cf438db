// Stands in for System.Data.OleDb.OleDbDataAdapter of the Jet/ACE OLE DB provider (Windows only):
// fills a DataTable with values typed as Jet types them (Long -> int, Bit -> bool, ...).
namespace System.Data.OleDb;

using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

public sealed class OleDbDataAdapter : IDisposable
{
    private readonly OleDbCommand _selectCommand;

    public OleDbDataAdapter(OleDbCommand selectCommand)
    {
        this._selectCommand = selectCommand;
    }

    public int Fill(DataTable dataTable)
    {
        using (SqliteCommand command = this._selectCommand.CreateSqliteCommand())
        using (SqliteDataReader reader = command.ExecuteReader())
        {
            Type[] types = new Type[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                types[i] = JetTypes.ClrTypeOf(JetTypes.OleDbTypeOf(reader.GetDataTypeName(i)));
            }

            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = Typed(reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i), types[i]);
                }

                rows.Add(row);
            }

            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Expressions have no declared type: they take the type of their first value.
                Type type = types[i] ?? rows.Find(row => row[i] != DBNull.Value)?[i].GetType() ?? typeof(object);
                string name = reader.GetName(i);
                // SQLite numbers a column name that recurs inside a nested join ("Label:1"); Jet
                // keeps the plain name when the result has it once.
                Match numbered = Regex.Match(name, @"^(.+):\d+$");
                if (numbered.Success && !dataTable.Columns.Contains(numbered.Groups[1].Value))
                {
                    name = numbered.Groups[1].Value;
                }

                // Jet names a repeated column after its table; numbering keeps it unique here.
                for (int n = 1; dataTable.Columns.Contains(name); n++)
                {
                    name = reader.GetName(i) + n.ToString(CultureInfo.InvariantCulture);
                }

                dataTable.Columns.Add(name, type);
            }

            foreach (object[] row in rows)
            {
                dataTable.Rows.Add(row);
            }

            return rows.Count;
        }
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// The value as the declared type; without one, integers that fit become int like Jet's Long.
    /// </summary>
    private static object Typed(object value, Type type)
    {
        if (value == DBNull.Value)
            return value;

        if (type is null)
            return value is long number && number >= int.MinValue && number <= int.MaxValue ? (int)number : value;

        return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}
