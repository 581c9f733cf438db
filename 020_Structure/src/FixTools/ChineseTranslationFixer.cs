/*
 * Writes six fixed display texts for language ID 2052 into LS_AttributeGroupText and
 * LS_AttributeText. A row is updated when one exists for that ID and language, and inserted
 * otherwise. FixIssue creates the DBA, opens it once for all six Upsert calls and closes it in
 * finally only if it is open. Any exception stops the remaining upserts and is recorded in the
 * caller's error list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Structure.FixTools
{
    public sealed class ChineseTranslationFixer : IIssueFixer, IDisposable
    {
        /// <summary>
        /// Created in FixIssue rather than in the constructor, so it stays null after an early
        /// return and Dispose guards with ?.
        /// </summary>
        private DBA _dba;

        private readonly List<ErrorItem> _errors;

        public ChineseTranslationFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            // Returns silently for an empty or nonexistent path, without adding to the error list.
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
                return;

            // connectionstring has to be valid by now, because otherwise the file wouldn't have been parsed
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);

            try
            {
                _dba.OpenDBConnection();
                // Group IDs 56, 68 and 72 go to LS_AttributeGroupText and attribute IDs 854, 849
                // and 1107 go to LS_AttributeText. The call order only matters in that an
                // exception skips every later call.
                Upsert("LS_AttributeGroupText", "认证", "56", "2052");
                Upsert("LS_AttributeGroupText", "安全性", "68", "2052");
                Upsert("LS_AttributeGroupText", "光分布", "72", "2052");
                Upsert("LS_AttributeText", "上下,左右摆动", "854", "2052");
                Upsert("LS_AttributeText", "格栅式", "849", "2052");
                Upsert("LS_AttributeText", "表面温度", "1107", "2052");
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception ocurred in ChineseTranslationFixer"));
            }
            finally
            {
                // Closing only when the state is Open covers the case where OpenDBConnection threw
                // before the connection was opened.
                if (_dba.State == ConnectionState.Open)
                {
                    _dba.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return !Helper.IsSecondVersionBigger("3.10.2.0", versionInformation.LastOpenendWithDmsVersion);
        }

        /// <summary>
        /// The table name selects the key column, AttributeGroupID for LS_AttributeGroupText and
        /// AttributeID for LS_AttributeText. Any other table name returns without touching the
        /// database. The value is embedded verbatim between single quotes in both the UPDATE and
        /// INSERT statements.
        /// </summary>
        private void Upsert(string dataTable, string value, string id, string languageId)
        {
            string queryIfExists;
            string updateQuery;
            string insertQuery;
            switch (dataTable)
            {
                case "LS_AttributeGroupText":
                    queryIfExists = $"Select * from {dataTable} where AttributeGroupID = {id} and LanguageID = {languageId}";
                    updateQuery = $"UPDATE {dataTable} SET DisplayName = '{value}' WHERE AttributeGroupID = {id} AND LanguageID = {languageId}";
                    insertQuery = $"Insert into {dataTable} (AttributeGroupID, LanguageID, DisplayName) values ({id}, {languageId}, '{value}') ";
                    break;
                case "LS_AttributeText":
                    queryIfExists = $"Select * from {dataTable} where AttributeID = {id} and LanguageID = {languageId}";
                    updateQuery = $"UPDATE {dataTable} SET DisplayName = '{value}' WHERE AttributeID = {id} AND LanguageID = {languageId}";
                    insertQuery = $"Insert into {dataTable} (AttributeID, LanguageID, DisplayName) values ({id}, {languageId}, '{value}') ";
                    break;
                default:
                    return;
            }

            using (var dbValueAttUpdated = _dba.ExecuteDBQuery(queryIfExists))
            {
                // Example: Upsert("LS_AttributeText", …, "854", "2052") selects rows with
                // AttributeID 854 and LanguageID 2052. If any exist, all of them get the new
                // DisplayName; otherwise one row is inserted.
                if (dbValueAttUpdated.Rows.Count > 0)
                {
                    _dba.ExecuteDBNonQuery(updateQuery);
                }
                else
                {
                    _dba.ExecuteDBNonQuery(insertQuery);
                }
            }
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
