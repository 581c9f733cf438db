using System.Data;
using Dial.Data.OleDatabases;
using Structure;
using StructureEnums;

namespace StructureRepositories
{
    /// <summary>
    /// Base of the repositories: runs SQL through the DBA's DBI (so every repository of one DBA
    /// shares its connection and pending transaction) and reaches the other repositories and the
    /// shared storage through the locator that resolved it.
    /// </summary>
    public abstract class DataRepository
    {
        /// <summary>
        /// Index into the cache statistics arrays.
        /// </summary>
        internal enum ObjectCacheStat
        {
            Hit = 0,
            Miss = 1
        }

        protected readonly DBI _dbi;

        protected DataRepository(DBI dbi)
        {
            _dbi = dbi;
        }

        /// <summary>
        /// Set by RepositoryLocator.Resolve on every instance it hands out.
        /// </summary>
        internal RepositoryLocator Locator { get; set; }

        protected static DatabaseTypes DBMSType => (DatabaseTypes)DBI.DBType;

        internal DataTable ExecuteDBQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        {
            return _dbi.ExecuteDBQuery(sqlQuery, parameters, transaction);
        }

        internal int ExecuteDBNonQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        {
            return _dbi.ExecuteDBNonQuery(sqlQuery, parameters, transaction);
        }

        internal void BeginTransaction()
        {
            _dbi.BeginTransaction();
        }

        internal void EndTransaction()
        {
            _dbi.EndTransaction();
        }

        internal void RollBackTransaction()
        {
            _dbi.RollBackTransaction();
        }

        /// <summary>
        /// Reports a notable step of an operation that went on (e.g. data added on the way).
        /// </summary>
        protected void OnOperationDebug(DBAEventArgs e)
        {
            Locator.Resolve<RepositoryStorage>().OnOperationDebug(e);
        }
    }
}
