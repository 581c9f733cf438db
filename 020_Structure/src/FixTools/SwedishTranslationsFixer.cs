/*
 * Writes three fixed content strings for language ID 1053 into the LanguageDependentInfo rows 136,
 * 138 and 141. Each Upsert updates an existing row or inserts a missing one, and any exception is
 * added to the caller's error list instead of being thrown. The fix runs when the previous
 * database version is below 25.
 */
using System.Data;
using Structure;

namespace Structure.FixTools
{
    public sealed class SwedishTranslationsFixer : IIssueFixer, IDisposable
    {
        private readonly List<ErrorItem> _errors;

        /// <summary>
        /// Assigned in FixIssue and released in Dispose.
        /// </summary>
        private DBA _dba;

        public SwedishTranslationsFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        /// <summary>
        /// Issue: All swedish translations of the list element AnteparaNo are corrupted.
        /// Fix It.
        /// </summary>
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
            {
                return;
            }

            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);

            // No transaction is used, so if one Upsert fails, the earlier ones stay written and
            // the later ones are skipped.
            try
            {
                _dba.OpenDBConnection();
                Upsert("LanguageDependentInfo", "Ingen", "136", "1053");
                Upsert("LanguageDependentInfo", "Stående", "138", "1053");
                Upsert("LanguageDependentInfo", "Pendlat montage", "141", "1053");
            }
            catch (Exception e)
            {
                _errors.Add(new ErrorItem(e, "Exception occurred in SwedishTranslationsFixer"));
            }
            finally
            {
                if (_dba.State == ConnectionState.Open)
                {
                    _dba.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // Example: a previous version of 24 returns true, while 25 returns false.
            return 25 > versionInformation.PreviousDatabaseVersion;
        }

        /// <summary>
        /// Checks whether a row with this ID and LanguageID exists. If it does, only Content is
        /// updated; otherwise a row is inserted with DialDefined 1 and SortNo 0. Example: ID 136
        /// with language 1053 present gives an UPDATE, and absent gives an INSERT.
        /// </summary>
        private void Upsert(string dataTable, string value, string id, string languageId)
        {
            var sqlQuery =
                $"Select * from {dataTable} where ID = {id} and LanguageID = {languageId}";
            var sqlUpdate = $"UPDATE {dataTable} SET Content = '{value}' WHERE ID = {id} AND LanguageID = {languageId}";
            var sqlInsert =
                $"Insert into {dataTable} (ID, LanguageID, DialDefined, SortNo, Content) values ({id}, {languageId}, 1, 0, '{value}') ";

            using (var existingTable = _dba.ExecuteDBQuery(sqlQuery))
            {
                if (existingTable.Rows.Count > 0)
                {
                    _dba.ExecuteDBNonQuery(sqlUpdate);
                    return;
                }

                _dba.ExecuteDBNonQuery(sqlInsert);
            }
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
