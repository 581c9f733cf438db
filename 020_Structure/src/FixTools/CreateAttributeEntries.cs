/*
 * Copies rows that the product database lacks out of the template database for four attribute
 * tables, all inside one transaction begun on the product connection. Each base-class sync
 * compares on every copied column and inserts a row only when no product row matches them all.
 * Every call here lists ID or names SectionId as its id column, so no ID is generated and template
 * IDs are copied as they are.
 */
namespace Structure.FixTools
{
  internal class CreateAttributeEntries : DbSetSyncFixer {

    private readonly string _pathToTemplateDatabase;

    public CreateAttributeEntries( string pathToTemplateDatabase ) {
      _pathToTemplateDatabase = pathToTemplateDatabase;
    }

    public override void FixIssue( string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation ) {
      using( var productDatabaseAccess = new DBA( pathToDatabaseToUpdate, false, connectionStringTemplate ) ) {
        using( var productScope = new DbaConnectionScope( productDatabaseAccess ) ) {
          using( var templateDatabaseAccess = new DBA( _pathToTemplateDatabase ) ) {
            using( var templateScope = new DbaConnectionScope( templateDatabaseAccess ) ) {
              productScope.Dba.BeginTransaction();

              SyncTableIfDbSetsAreMissing( productScope.Dba, templateScope.Dba, "DA_Category", ["ID", "Name", "SectionId"] );
              SyncTableIfDbSetsAreMissing( productScope.Dba, templateScope.Dba, "DA_Section", ["ID", "Name", "NodeType", "NodeSubType"] );
              SyncTableIfDbSetsAreMissing( productScope.Dba, templateScope.Dba, "DA_Type", ["ID", "Name"] );
              SyncTableIfDbSetsAreMissing( productScope.Dba, templateScope.Dba, "DA_SectionNodes", "SectionId", ["SectionId", "NodeTypeId", "NodeSubTypeId"] );

              productScope.Dba.EndTransaction();
            }
          }
        }
      }
    }

    public override bool UpdateRequired( DatabaseVersionInformation versionInformation ) {
      return Helper.IsSecondVersionBigger( versionInformation.LastOpenendWithDmsVersion, "3.9.1.0" );
    }
  }
}
