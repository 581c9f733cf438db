// Stands in for System.Data.OleDb.OleDbTransaction of the Jet/ACE OLE DB provider (Windows only):
// a transaction of the SQLite file behind the connection.
namespace System.Data.OleDb;

using System.Data.Common;
using Mono.Data.Sqlite;

public sealed class OleDbTransaction : DbTransaction
{
    private readonly OleDbConnection _connection;

    internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
    {
        this._connection = connection;
        this.Inner = inner;
    }

    public override IsolationLevel IsolationLevel => this.Inner.IsolationLevel;

    protected override DbConnection DbConnection => this._connection;

    internal SqliteTransaction Inner { get; }

    public override void Commit()
        => this.Inner.Commit();

    public override void Rollback()
        => this.Inner.Rollback();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            this.Inner.Dispose();

        base.Dispose(disposing);
    }
}
