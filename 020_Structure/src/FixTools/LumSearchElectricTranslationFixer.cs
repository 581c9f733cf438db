/*
 * Overwrites the DisplayName of attribute 1299 for language 2057 in LS_AttributeText with a fixed
 * string, on a connection it opens and closes itself.
 */
using System.Data;
using Structure;

namespace Structure.FixTools
{
    internal sealed class LumSearchElectricTranslationFixer : IIssueFixer
    {
        /// <summary>
        /// Only assigned in FixIssue to hold the path for the DBA constructor; nothing else reads
        /// it.
        /// </summary>
        private string _pathToDatabase;

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate)) return;
            _pathToDatabase = pathToDatabaseToUpdate;

            using (DBA dbWriter = new(_pathToDatabase, false, connectionStringTemplate))
            {
                try
                {
                    dbWriter.OpenDBConnection();

                    // A plain overwrite, so running it again leaves the same text; rows for other
                    // languages are not touched.
                    dbWriter.ExecuteDBNonQuery("UPDATE LS_AttributeText SET DisplayName = 'Dimmable 1..10V' WHERE AttributeID = 1299 AND LanguageID = 2057", null, false);
                }
                finally
                {
                    if (dbWriter.State == ConnectionState.Open)
                        dbWriter.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// Returns the helper result directly; the version argument of FixIssue is never read.
        /// </summary>
        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            //prior 3.8.3.0 there has been a bug in the IDialOfflineGenerator_FacadeInterface (the content matched the internal name)
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.8.3.0");
        }
    }
}
