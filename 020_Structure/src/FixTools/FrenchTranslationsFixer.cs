/*
 * Writes two fixed texts into LanguageDependentInfo for language 1036, under entry IDs 140 and
 * 137. A row that already exists for that ID and language is updated; otherwise a new one is
 * inserted. A missing or empty path ends the call at once, and any exception is added to the
 * shared error list instead of being thrown. The two writes are not wrapped in a transaction here,
 * so a failure in the second does not undo the first.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    public sealed class FrenchTranslationsFixer : IIssueFixer, IDisposable
    {
        /// <summary>
        /// Held in a field so Dispose can release the connection created in FixIssue; it stays null
        /// until FixIssue passes the path check.
        /// </summary>
        private DBA _dba;
        private readonly System.Collections.Generic.List<ErrorItem> _errors;

        public FrenchTranslationsFixer(System.Collections.Generic.List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
                return;

            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            try
            {
                _dba.OpenDBConnection();

                Upsert("LanguageDependentInfo", "Encastré", "140", "1036");

                Upsert("LanguageDependentInfo", "Plafonnier", "137", "1036");
            }
            catch (Exception exc)
            {
                _errors.Add(new ErrorItem(exc, "Exception occurred in FrenchTranslationsFixer"));
            }
            finally
            {
                if (_dba.State == ConnectionState.Open)
                {
                    _dba.CloseDBConnection();
                }
            }
        }

        private void Upsert(string dataTable, string value, string id, string languageId)
        {
            // Table name, ID and language ID go into the SQL text directly; only the content is
            // passed as a parameter, so accented characters need no quoting.
            var query = $"Select * from {dataTable} where ID = {id} and LanguageID = {languageId}";
            var update = $"UPDATE {dataTable} SET Content = [Content:] WHERE ID = {id} AND LanguageID = {languageId}";
            // A new row gets DialDefined 1 and SortNo 0.
            var insert = $"Insert into {dataTable} (ID, LanguageID, DialDefined, SortNo, Content) values ({id}, {languageId}, 1, 0, [Content:]) ";
            var dbParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter("Content:", OleDbType.VarWChar, value)
            };

            using (var dt = _dba.ExecuteDBQuery(query))
            {
                // there is an entry, update it
                if (dt.Rows.Count > 0)
                {
                    _dba.ExecuteDBNonQuery(update, dbParams);
                }
                else // no entry, insert it
                {
                    _dba.ExecuteDBNonQuery(insert, dbParams);
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // True for any previous database version below 27, for example 26; 27 and above give
            // false.
            if (versionInformation.PreviousDatabaseVersion < 27)
                return true;

            return false;
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
