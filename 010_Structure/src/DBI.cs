/*
 * Wraps one OleDatabaseConnection built from a file path and an optional connection-string
 * template. OpenDBConnection must run first, because the transaction and query methods call
 * straight into that connection or into OleDatabaseConnectionExtensions. CloseDBConnection closes,
 * disposes and clears the connection, so State then reports Closed and OpenDBConnection can start
 * again.
 */
using Dial.Data.OleDatabases;

// ReSharper disable IdentifierTypo
// ReSharper disable StringLiteralTypo
// ReSharper disable CommentTypo

namespace Structure;

using System.Data;
using System.Data.OleDb;
using System.Globalization;

/// <summary>
/// Database interface for OleDb-based access to Microsoft Access, Excel, and compatible data sources.
/// Provides connection, transaction, query and non-query operations via
/// <see cref="OleDatabaseConnection"/>.
/// </summary>
public sealed class DBI : IDisposable
{
    #region Declare variables
    private readonly string _databaseFilePath;

    /// <summary>
    /// The connection string, it is optional.
    /// <br/>
    /// <example>
    /// “Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}…”
    /// <br/>
    /// ...where {0} is replaced by the file path. 
    /// </example>
    /// </summary>
    private readonly string? _connectionStringTemplate;
    #endregion

    #region Constructors
    public DBI(string dbPath, string? connectionStringTemplate = null)
    {
        this._databaseFilePath = dbPath;
        this._connectionStringTemplate = connectionStringTemplate;
    }
    #endregion

    #region Methods

    #region Connection
    /// <summary>
    /// Any existing connection is disposed before it is replaced, so calling this twice leaves one
    /// live connection.
    /// </summary>
    public void OpenDBConnection()
    {
        if (string.IsNullOrWhiteSpace(this._connectionStringTemplate))
        {
            this.OleDatabaseConnection?.Dispose();
            // With no template (null or whitespace), the raw path goes to the two-argument
            // constructor with an empty second argument.
            this.OleDatabaseConnection = new Dial.Data.OleDatabases.OleDatabaseConnection(this._databaseFilePath, string.Empty);
        }
        else
        {
            this.OleDatabaseConnection?.Dispose();
            // {0} in the template becomes the file path, formatted with the invariant culture; a
            // template with a higher placeholder such as {1} makes string.Format throw
            // FormatException.
            this.OleDatabaseConnection = new Dial.Data.OleDatabases.OleDatabaseConnection(string.Format(CultureInfo.InvariantCulture, this._connectionStringTemplate, this._databaseFilePath));
        }

        this.OleDatabaseConnection.Open();
    }

    /// <summary>
    /// Before OpenDBConnection, or after CloseDBConnection, the property is null and this throws
    /// NullReferenceException; the same holds for the methods below.
    /// </summary>
    public void BeginTransaction()
        => this.OleDatabaseConnection.BeginTransaction();

    public void EndTransaction()
        => this.OleDatabaseConnection.CommitTransaction();

    public void RollBackTransaction()
        => this.OleDatabaseConnection.RollbackTransaction();

    public void CloseDBConnection()
    {
        if (this.OleDatabaseConnection is null)
            return;

        this.OleDatabaseConnection.Close();
        this.OleDatabaseConnection.Dispose();
        this.OleDatabaseConnection = null;
    }
    #endregion

    #region Queries
    public static int DBType => 1;

    /// <summary>
    /// Reports Closed when no connection object exists, rather than throwing.
    /// </summary>
    public ConnectionState State => this.OleDatabaseConnection?.State ?? ConnectionState.Closed;

    public DataTable ExecuteDBQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>? parameters, bool transaction)
        => OleDatabaseConnectionExtensions.ExecuteDbQuery(this.OleDatabaseConnection, sqlQuery, parameters, transaction);

    public DataTable ExecuteDBQueryRaw(string sqlQuery, bool transaction)
        => this.ExecuteDBQuery(sqlQuery, null, transaction);

    public int ExecuteDBNonQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>? parameters, bool transaction)
        => OleDatabaseConnectionExtensions.ExecuteDbNonQuery(this.OleDatabaseConnection, sqlQuery, parameters, transaction);

    public int ExecuteDBNonQueryRaw(string sqlQuery, bool transaction)
        => this.ExecuteDBNonQuery(sqlQuery, null, transaction);
    #endregion

    #endregion

    #region Getters And Setters
    /// <summary>
    /// Null until OpenDBConnection runs and again after CloseDBConnection.
    /// </summary>
    public OleDbConnection? OleDbConnection => this.OleDatabaseConnection?.Reference;

    public OleDatabaseConnection? OleDatabaseConnection { get; private set; }
    #endregion

    #region Cleanup

    /// <summary>
    /// Unlike CloseDBConnection, this neither calls Close nor clears the property.
    /// </summary>
    public void Dispose()
    {
        this.OleDatabaseConnection?.Dispose();
    }
    #endregion
}
