// Stands in for System.Data.OleDb.OleDbConnection of the Jet/ACE OLE DB provider (Windows only):
// the database file named by "Data Source=" is an SQLite file (the Provider and the password are
// not used), and the schema rowsets are answered from sqlite_master and SQLite's pragmas.
namespace System.Data.OleDb;

using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

public sealed class OleDbConnection : DbConnection
{
    private string _connectionString;

    private string _dataSource;

    static OleDbConnection()
    {
        JetFunctions.Register();
    }

    public OleDbConnection(string connectionString)
    {
        this.ConnectionString = connectionString;
    }

    public override string ConnectionString
    {
        get => this._connectionString;
        // Setting this on an open connection swaps the open SQLite connection for a new closed
        // one, where the real class throws InvalidOperationException.
        set
        {
            this._connectionString = value;
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = value };
            this._dataSource = builder.TryGetValue("Data Source", out object dataSource) ? (string)dataSource : string.Empty;
            this.Inner?.Dispose();
            this.Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = this.DataSource }.ToString());
        }
    }

    public override string Database => string.Empty;

    public override string DataSource => this._dataSource;

    public override string ServerVersion => this.Inner.ServerVersion;

    public override ConnectionState State => this.Inner.State;

    internal SqliteConnection Inner { get; private set; }

    public override void Open()
        => this.Inner.Open();

    public override void Close()
        => this.Inner.Close();

    public new OleDbTransaction BeginTransaction()
        => new OleDbTransaction(this, this.Inner.BeginTransaction());

    public override void ChangeDatabase(string databaseName)
        => throw new NotSupportedException();

    /// <summary>
    /// The schema rowsets Tables, Columns, Primary_Keys, Foreign_Keys and Procedures (always
    /// empty: SQLite keeps no stored queries), filtered by the restrictions in column order.
    /// </summary>
    public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
    {
        DataTable table;
        if (schema == OleDbSchemaGuid.Tables)
            table = this.TablesSchema();
        else if (schema == OleDbSchemaGuid.Columns)
            table = this.ColumnsSchema();
        else if (schema == OleDbSchemaGuid.Primary_Keys)
            table = this.PrimaryKeysSchema();
        else if (schema == OleDbSchemaGuid.Foreign_Keys)
            table = this.ForeignKeysSchema();
        else if (schema == OleDbSchemaGuid.Procedures)
            table = Schema("PROCEDURE_CATALOG", "PROCEDURE_SCHEMA", "PROCEDURE_NAME");
        else
            throw new ArgumentException($"The schema {schema} is not supported.", nameof(schema));

        return Restricted(table, restrictions);
    }

    /// <summary>
    /// The collections Tables and Indexes.
    /// </summary>
    public override DataTable GetSchema(string collectionName, string[] restrictionValues)
    {
        switch (collectionName)
        {
            case "Tables":
                return Restricted(this.TablesSchema(), restrictionValues);
            case "Indexes":
                return Restricted(this.IndexesSchema(), restrictionValues);
            default:
                throw new ArgumentException($"The collection {collectionName} is not supported.", nameof(collectionName));
        }
    }

    /// <summary>
    /// The rows of an SQLite pragma about one table.
    /// </summary>
    internal List<DataRow> Pragma(string pragma, string table)
        => this.Query($"PRAGMA {pragma}('{table.Replace("'", "''")}')");

    /// <summary>
    /// The isolation level is ignored here, unlike the real class, which passes it on to the
    /// provider.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        => this.BeginTransaction();

    /// <summary>
    /// CreateCommand throws here, where the real class returns an OleDbCommand bound to this
    /// connection.
    /// </summary>
    protected override DbCommand CreateDbCommand()
        => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            this.Inner.Dispose();

        base.Dispose(disposing);
    }

    private static DataTable Schema(params string[] columns)
    {
        DataTable table = new DataTable();
        foreach (string column in columns)
        {
            table.Columns.Add(column, column.EndsWith("_NAME") ? typeof(string) : typeof(object));
        }

        return table;
    }

    private static DataTable Restricted(DataTable table, object[] restrictions)
    {
        for (int i = 0; i < (restrictions?.Length ?? 0); i++)
        {
            if (restrictions[i] is null)
                continue;

            foreach (DataRow row in table.Rows.Cast<DataRow>().ToList())
            {
                if (!string.Equals(Convert.ToString(row[i]), Convert.ToString(restrictions[i]), StringComparison.OrdinalIgnoreCase))
                    table.Rows.Remove(row);
            }
        }

        return table;
    }

    private List<DataRow> Query(string sql)
    {
        DataTable table = new DataTable();
        using (SqliteCommand command = this.Inner.CreateCommand())
        {
            command.CommandText = sql;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
        }

        return table.Rows.Cast<DataRow>().ToList();
    }

    private List<DataRow> Tables()
        => this.Query("SELECT name, type, sql FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' ORDER BY name");

    private DataTable TablesSchema()
    {
        DataTable schema = Schema("TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE");
        foreach (DataRow table in this.Tables())
        {
            // Only TABLE and VIEW rows appear, and SQLite's own tables are left out, whereas Jet
            // also lists its system tables, as SYSTEM TABLE.
            schema.Rows.Add(null, null, table["name"], ((string)table["type"]).ToUpperInvariant());
        }

        return schema;
    }

    private DataTable ColumnsSchema()
    {
        // Only these nine columns are filled; the real rowset has more, such as COLUMN_HASDEFAULT
        // and COLUMN_FLAGS.
        DataTable schema = Schema("TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION", "COLUMN_DEFAULT", "IS_NULLABLE", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH");
        foreach (DataRow table in this.Tables())
        {
            foreach (DataRow column in this.Pragma("table_info", (string)table["name"]))
            {
                string declaredType = (string)column["type"];
                OleDbType type = JetTypes.OleDbTypeOf(declaredType);
                schema.Rows.Add(null, null, table["name"], column["name"], Convert.ToInt64(column["cid"]) + 1, column["dflt_value"], Convert.ToInt64(column["notnull"]) == 0, (int)type, type == OleDbType.WChar ? (object)(long)JetTypes.MaximumLength(declaredType) : DBNull.Value);
            }
        }

        return schema;
    }

    /// <summary>
    /// A key declared as CONSTRAINT name PRIMARY KEY keeps its name; any other is "PrimaryKey".
    /// </summary>
    private DataTable PrimaryKeysSchema()
    {
        DataTable schema = Schema("TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL", "PK_NAME");
        foreach (DataRow table in this.Tables())
        {
            Match name = Regex.Match(Convert.ToString(table["sql"]), @"CONSTRAINT\s+(?:\[([^\]]+)\]|`([^`]+)`|(\w+))\s+PRIMARY\s+KEY", RegexOptions.IgnoreCase);
            string keyName = name.Success ? name.Groups[1].Value + name.Groups[2].Value + name.Groups[3].Value : "PrimaryKey";
            foreach (DataRow column in this.Pragma("table_info", (string)table["name"]).Where(column => Convert.ToInt64(column["pk"]) > 0).OrderBy(column => Convert.ToInt64(column["pk"])))
            {
                schema.Rows.Add(null, null, table["name"], column["name"], Convert.ToInt64(column["pk"]), keyName);
            }
        }

        return schema;
    }

    private DataTable ForeignKeysSchema()
    {
        // Only the restriction columns and the two column names are given; the real rowset also
        // has FK_NAME, ORDINAL, UPDATE_RULE and DELETE_RULE.
        DataTable schema = Schema("PK_TABLE_CATALOG", "PK_TABLE_SCHEMA", "PK_TABLE_NAME", "FK_TABLE_CATALOG", "FK_TABLE_SCHEMA", "FK_TABLE_NAME", "PK_COLUMN_NAME", "FK_COLUMN_NAME");
        foreach (DataRow table in this.Tables())
        {
            foreach (DataRow key in this.Pragma("foreign_key_list", (string)table["name"]))
            {
                schema.Rows.Add(null, null, key["table"], null, null, table["name"], key["to"], key["from"]);
            }
        }

        return schema;
    }

    /// <summary>
    /// One row per indexed column, under the index's Jet name (see JetSql.IndexName).
    /// </summary>
    private DataTable IndexesSchema()
    {
        DataTable schema = Schema("TABLE_CATALOG", "TABLE_SCHEMA", "INDEX_NAME", "TYPE", "TABLE_NAME", "COLUMN_NAME");
        // Indexes that SQLite builds for keys have no sql and are skipped, so a primary key, which
        // Jet lists as an index, gives no rows here.
        foreach (DataRow index in this.Query("SELECT name, tbl_name FROM sqlite_master WHERE type = 'index' AND sql IS NOT NULL"))
        {
            string name = (string)index["name"];
            string prefix = index["tbl_name"] + "_";
            foreach (DataRow column in this.Pragma("index_info", name))
            {
                schema.Rows.Add(null, null, name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? name.Substring(prefix.Length) : name, null, index["tbl_name"], column["name"]);
            }
        }

        return schema;
    }
}
