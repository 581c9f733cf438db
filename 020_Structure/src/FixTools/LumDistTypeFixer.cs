/*
 * Rewrites the Content of LumDistType rows so that each '/'-separated part starts with a capital
 * letter. All rows are read once. Inside one transaction, each row that needs a change is
 * title-cased with the culture of its LanguageID and written back. Any exception rolls back every
 * update of the run and is not rethrown.
 */
using Dial.Data.OleDatabases;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Structure.FixTools
{
    public sealed class LumDistTypeFixer : IIssueFixer
    {
        private readonly DBA _dba;

        /// <summary>
        /// The connection target is fixed here; FixIssue ignores the path and template it receives.
        /// </summary>
        public LumDistTypeFixer(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
        }

        /// <summary>
        /// ToTitleCase works per word and lowers the other letters of words that are not all upper
        /// case, so "wide beam" becomes "Wide Beam".
        /// </summary>
        private static void ConvertFirstCharToUpper(IList<string> strings, TextInfo textInfo)
        {
            for (int i = 0; i < strings.Count; i++)
                if (!string.IsNullOrEmpty(strings[i]))
                    strings[i] = textInfo.ToTitleCase(strings[i]);
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            try
            {
                _dba.OpenDBConnection();
                using DataTable table = _dba.ExecuteDBQuery("SELECT * FROM LumDistType;", null, false);
                _dba.BeginTransaction();

                foreach (DataRow row in table.Rows.Cast<DataRow>())
                {
                    int id = (int)row["ID"];
                    int langId = (int)row["LanguageID"];
                    string content = row["Content"].ToString();

                    // Empty segments are dropped and parts are trimmed, so "wide/ narrow" gives
                    // ["wide", "narrow"], which is later stored as "Wide / Narrow".
                    string[] values = content.Split(['/'], StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim()).ToArray();

                    // Rows whose parts already start upper case are skipped, so their spacing is
                    // not rewritten either.
                    if (Array.TrueForAll(values, x => string.IsNullOrEmpty(x) || char.IsUpper(x[0])))
                        continue;

                    // LanguageID is used as a culture LCID; an unknown one throws, and the catch
                    // rolls back the whole run.
                    CultureInfo cultureInfo = CultureInfo.GetCultureInfo(langId);
                    ConvertFirstCharToUpper(values, cultureInfo.TextInfo);
                    content = string.Join(" / ", values);

                    _dba.ExecuteDBNonQuery(
                        "UPDATE LumDistType SET LumDistType.Content = [Content:] WHERE ID = [Id:] AND LanguageID = [LangId:];",
                        new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                        {
                            new("Content", System.Data.OleDb.OleDbType.VarWChar, content),
                            new("Id", System.Data.OleDb.OleDbType.Integer, id),
                            new("LangId", System.Data.OleDb.OleDbType.Integer, langId)
                        }, true);
                }

                _dba.EndTransaction();
            }
            catch
            {
                _dba.RollBackTransaction();
            }
            finally
            {
                _dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return versionInformation.PreviousDatabaseVersion < 28;
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
