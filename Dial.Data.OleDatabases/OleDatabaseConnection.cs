namespace Dial.Data.OleDatabases;

using System;
using System.Data;
using System.Data.OleDb;

/// <summary>
/// A connection to an Access-format database file, with at most one pending transaction.
/// </summary>
public sealed class OleDatabaseConnection : IDisposable
{
    private const string ConnectionStringFormat = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Jet OLEDB:Database Password={1};";

    public OleDatabaseConnection(string databaseFilePath, string password)
        : this(string.Format(ConnectionStringFormat, databaseFilePath, password))
    {
    }

    public OleDatabaseConnection(string connectionString)
    {
        this.Reference = new OleDbConnection(connectionString);
    }

    /// <summary>
    /// The provider's connection this one wraps.
    /// </summary>
    public OleDbConnection Reference { get; }

    /// <summary>
    /// The transaction begun by BeginTransaction, null when none is pending.
    /// </summary>
    internal OleDbTransaction Transaction { get; private set; }

    public ConnectionState State => this.Reference.State;

    public void Open()
        => this.Reference.Open();

    /// <summary>
    /// Closing rolls back a transaction that is still pending.
    /// </summary>
    public void Close()
    {
        this.EndTransaction();
        this.Reference.Close();
    }

    public void BeginTransaction()
        => this.Transaction = this.Reference.BeginTransaction();

    public void CommitTransaction()
    {
        this.Transaction.Commit();
        this.EndTransaction();
    }

    /// <summary>
    /// Does nothing when no transaction is pending.
    /// </summary>
    public void RollbackTransaction()
    {
        this.Transaction?.Rollback();
        this.EndTransaction();
    }

    public void Dispose()
    {
        this.Close();
        this.Reference.Dispose();
    }

    private void EndTransaction()
    {
        this.Transaction?.Dispose();
        this.Transaction = null;
    }
}
