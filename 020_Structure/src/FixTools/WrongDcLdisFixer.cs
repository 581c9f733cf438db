/*
 * Cleans the LanguageDependentInfo table of a product database. For each ID that appears with more
 * than one distinct LanguageDependentInfoTypeID, the rows of that ID with type 10 are deleted.
 * FixIssue opens the connection itself and closes it in a finally block, so the connection is
 * closed even when a query throws. Exceptions are not caught here and reach the caller.
 */
using System;
using System.Data;
using System.Data.OleDb;

using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    using Dial.Data.OleDatabases;

    internal sealed class WrongDcLdisFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var productDba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    productDba.OpenDBConnection();

                    using (var result = productDba.ExecuteDBQuery("SELECT DISTINCT ID FROM LanguageDependentInfo"))
                    {
                        foreach (DataRow row in result.Rows)
                        {
                            int id = System.Convert.ToInt32(row[0]);
                            // The same parameter collection feeds both the per-ID type query and
                            // the delete.
                            var par = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                          {
                                              new OleDatabaseCommandParameter("[Id:]", OleDbType.Integer, id)
                                          };

                            using (var idRows = productDba.ExecuteDBQuery("SELECT DISTINCT LanguageDependentInfoTypeID FROM LanguageDependentInfo WHERE ID = [Id:]", par))
                            {
                                // Example: an ID with types 10 and 20 loses only its type-10 rows,
                                // while an ID whose only type is 10 keeps them.
                                if (idRows.Rows.Count > 1)
                                {
                                    productDba.ExecuteDBNonQuery(
                                        "DELETE FROM LanguageDependentInfo WHERE ID = [Id:] AND LanguageDependentInfoTypeID = 10",
                                        par);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    productDba.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return !Helper.IsSecondVersionBigger("3.8.6.1", versionInformation.LastOpenendWithDmsVersion);
        }
    }
}
