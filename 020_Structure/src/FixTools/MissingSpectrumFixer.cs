/*
 * Adds Spectrum rows that are missing from the updated database by taking them from the template
 * database, through the inherited SyncTableIfDbSetsAreMissing. Label is passed as the first column
 * set and Label, Content and Type as the second. The work runs between BeginTransaction and
 * EndTransaction on the updated database.
 */
using StructureEnums;

namespace Structure.FixTools
{
    internal sealed class MissingSpectrumFixer : DbSetSyncFixer
    {
        private readonly string _pathToTemplateDatabase;

        public MissingSpectrumFixer(string pathToTemplateDatabase)
        {
            _pathToTemplateDatabase = pathToTemplateDatabase;
        }

        public override void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            using var toUpdateDba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            // Each connection scope is declared after its DBA, so it is disposed before that DBA,
            // in reverse order of declaration.
            using var toUpdateDbScope = new DbaConnectionScope(toUpdateDba);
            using var templateDba = new DBA(_pathToTemplateDatabase, false, connectionStringTemplate);
            using var templateDbScope = new DbaConnectionScope(templateDba);
            toUpdateDbScope.Dba.BeginTransaction();
            SyncTableIfDbSetsAreMissing(toUpdateDbScope.Dba, templateDbScope.Dba, "Spectrum",
                new[] { "Label" }, new[] { "Label", "Content", "Type" });
            toUpdateDbScope.Dba.EndTransaction();
        }

        public override bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.0.1");
        }
    }
}
