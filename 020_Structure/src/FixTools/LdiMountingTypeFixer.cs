/*
 * Overwrites the Content of each LanguageDependentInfo row with language 0 and type 8, using the
 * Content of the row that has the same ID, language 2057 and type 8. Because of the inner join, a
 * language 0 row without such a counterpart keeps its content.
 */
namespace Structure.FixTools
{
    internal sealed class LdiMountingTypeFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                using (var scope = new DbaConnectionScope(dba))
                {
                    scope.Dba.ExecuteDBNonQuery(@"UPDATE LanguageDependentInfo AS LDI
                    INNER JOIN LanguageDependentInfo AS NewLDI
                    ON LDI.ID = NewLDI.ID
                    SET LDI.Content = NewLDI.Content
                    WHERE LDI.LanguageID = 0
                    AND NewLDI.LanguageID = 2057
                    AND LDI.LanguageDependentInfoTypeID = 8
                    AND NewLDI.LanguageDependentInfoTypeID = 8");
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
