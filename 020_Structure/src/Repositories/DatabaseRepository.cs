using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using DBStructureComparer;
using Dial.Data.OleDatabases;
using Dial.Security.Cryptography;

namespace Structure.Repositories
{
    /// <summary>
    /// The database itself: its status properties (the Property/Value rows of _DatabaseStatus,
    /// e.g. DBTimestamp, IncrementalDatabaseVersion, MinRequiredDMTVersion), its users (_User,
    /// the password kept as its MD5 digest), the comparison of its structure with the template's,
    /// and emptying it.
    /// </summary>
    internal class DatabaseRepository : DataRepository
    {
        public DatabaseRepository(DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// The property's value, null when the database has no row for it.
        /// </summary>
        public string GetDatabaseStatus(string property, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("Property", OleDbType.VarWChar, property)
            };
            using (DataTable table = ExecuteDBQuery("SELECT [Value] FROM _DatabaseStatus WHERE Property=[Property:]", parameters, transaction))
            {
                return table.Rows.Count > 0 ? table.Rows[0]["Value"] as string : null;
            }
        }

        /// <summary>
        /// Overwrites the property's value, or adds the property.
        /// </summary>
        public void SetDataBaseStatus(string property, string value, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("Value", OleDbType.VarWChar, value),
                new OleDatabaseCommandParameter("Property", OleDbType.VarWChar, property)
            };
            if (ExecuteDBNonQuery("UPDATE _DatabaseStatus SET [Value]=[Value:] WHERE Property=[Property:]", parameters, transaction) == 0)
            {
                ExecuteDBNonQuery("INSERT INTO _DatabaseStatus (Property, [Value]) VALUES ([Property:], [Value:])", parameters, transaction);
            }
        }

        /// <summary>
        /// The users' names (column UserName), in order.
        /// </summary>
        public DataTable GetUserTable()
        {
            return ExecuteDBQuery("SELECT UserName FROM _User ORDER BY UserName", null, false);
        }

        /// <summary>
        /// Throws InvalidOperationException when the user exists.
        /// </summary>
        public void CreateUser(string userName, string password)
        {
            using (DataTable table = ExecuteDBQuery("SELECT UserName FROM _User WHERE UserName=[UserName:]", UserParameters(userName, password), false))
            {
                if (table.Rows.Count > 0)
                {
                    throw new InvalidOperationException($"User {userName} exists already.");
                }
            }
            ExecuteDBNonQuery("INSERT INTO _User (UserName, [Password]) VALUES ([UserName:], [Password:])", UserParameters(userName, password), false);
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no such user.
        /// </summary>
        public void ChangeUserPassword(string userName, string password)
        {
            if (ExecuteDBNonQuery("UPDATE _User SET [Password]=[Password:] WHERE UserName=[UserName:]", UserParameters(userName, password), false) == 0)
            {
                throw new InvalidOperationException($"User {userName} not found.");
            }
        }

        /// <summary>
        /// False when there was no such user.
        /// </summary>
        public bool DeleteUser(string userName)
        {
            return ExecuteDBNonQuery("DELETE FROM _User WHERE UserName=[UserName:]", UserParameters(userName, string.Empty), false) == 1;
        }

        private static OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> UserParameters(string userName, string password)
        {
            return new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("UserName", OleDbType.VarWChar, userName),
                new OleDatabaseCommandParameter("Password", OleDbType.VarWChar, MD5Hash.ComputeHash(password))
            };
        }

        /// <summary>
        /// Compares the structure with the template database's (DBStructureCompare, nothing added).
        /// Result is true when they are identical, Message is the comparer's result and
        /// AdditionalInfo its log. A cancelled worker ends the check before it starts.
        /// </summary>
        public CheckInfo CheckDBStructure(BackgroundWorker worker, DoWorkEventArgs e)
        {
            CheckInfo info = new CheckInfo();
            if (worker != null && worker.CancellationPending)
            {
                e.Cancel = true;
                return info;
            }

            string templatePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
            System.IO.File.WriteAllBytes(templatePath, FileResource.TemplateDatabase);
            try
            {
                using (DBI template = new DBI(templatePath, Locator.Resolve<RepositoryStorage>().ConnectionStringTemplate))
                {
                    template.OpenDBConnection();
                    DBStructureCompare comparer = new DBStructureCompare();
                    CompareResult result = comparer.Compare(template.OleDbConnection, _dbi.OleDbConnection, false);
                    template.CloseDBConnection();
                    info.Result = (result & CompareResult.Identical) == CompareResult.Identical;
                    info.Message = result.ToString();
                    info.AdditionalInfo = comparer.Log;
                }
            }
            finally
            {
                System.IO.File.Delete(templatePath);
            }
            return info;
        }

        /// <summary>
        /// Deletes every row of every table; returns how many.
        /// </summary>
        public int ClearAllTablesInOldDB(bool transaction)
        {
            int deleted = 0;
            using (DataTable tables = _dbi.OleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }))
            {
                foreach (DataRow table in tables.Rows)
                {
                    deleted += ExecuteDBNonQuery("DELETE FROM [" + table["TABLE_NAME"] + "]", null, transaction);
                }
            }
            return deleted;
        }
    }
}
