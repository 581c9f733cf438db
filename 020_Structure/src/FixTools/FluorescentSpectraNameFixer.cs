/*
 * Rewrites the Label of every Spectrum row with ID below 27, replacing the text Flourescent with
 * Fluorescent. All rows are read once and then updated one by one, with the label passed as a
 * parameter. Everything runs in a single transaction that is committed only after the last update;
 * any failure rolls back every change and is rethrown.
 */
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.FixTools
{
    internal sealed class FluorescentSpectraNameFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    dba.OpenDBConnection();
                    dba.BeginTransaction();

                    using (var dt = dba.ExecuteDBQuery($"SELECT * FROM Spectrum WHERE ID < 27;", null, true))
                    {
                        foreach (var row in dt.AsEnumerable())
                        {
                            // Columns are read by position through ListPosition, so the enum
                            // values must match the column order of Spectrum. A label without the
                            // searched text is written back unchanged.
                            var label = row.ItemArray[(int) ListPosition.Label].ToString().Replace("Flourescent", "Fluorescent");
                            var dbParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                            {
                                new OleDatabaseCommandParameter("Label:", OleDbType.VarWChar, label)
                            };
                            dba.ExecuteDBNonQuery(
                                $"UPDATE Spectrum SET Label = [Label:] WHERE {nameof(ListPosition.ID)} = {(int) row.ItemArray[(int) ListPosition.ID]};", dbParams, true);
                        }
                        dba.EndTransaction();
                    }
                }
                catch
                {
                    dba.RollBackTransaction();
                    throw;
                }
                finally
                {
                    dba.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            if (!Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.11.0.0"))
                return false;

            return true;
        }
    }
}
