using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;

namespace Structure.Repositories
{
    /// <summary>
    /// The label of the catalogue database: the one row of the _DatabaseLabel table.
    /// </summary>
    internal class DatabaseLabelRepository : DataRepository
    {
        public DatabaseLabelRepository(DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// One label per row; empty when the database has none.
        /// </summary>
        public IEnumerable<DatabaseLabel> GetAll(bool transaction)
        {
            using (DataTable table = ExecuteDBQuery("SELECT InternalName, Label FROM _DatabaseLabel", null, transaction))
            {
                return table.Rows.Cast<DataRow>().Select(row => new DatabaseLabel
                {
                    InternalName = row["InternalName"] as string ?? string.Empty,
                    Label = row["Label"] as string ?? string.Empty
                }).ToList();
            }
        }

        /// <summary>
        /// Overwrites the label, or adds it when there is none.
        /// </summary>
        public void Upsert(DatabaseLabel databaseLabel, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("InternalName", OleDbType.VarWChar, databaseLabel.InternalName),
                new OleDatabaseCommandParameter("Label", OleDbType.VarWChar, databaseLabel.Label)
            };
            if (ExecuteDBNonQuery("UPDATE _DatabaseLabel SET InternalName=[InternalName:], Label=[Label:]", parameters, transaction) == 0)
            {
                ExecuteDBNonQuery("INSERT INTO _DatabaseLabel (InternalName, Label) VALUES ([InternalName:], [Label:])", parameters, transaction);
            }
        }

        public void Delete(bool transaction)
        {
            ExecuteDBNonQuery("DELETE FROM _DatabaseLabel", null, transaction);
        }
    }
}
