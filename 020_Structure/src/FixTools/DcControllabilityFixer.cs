/*
 * Runs one fixed UPDATE that sets LanguageDependentInfoTypeID to 10 on a single
 * LanguageDependentInfo row.
 */
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.FixTools
{
  internal sealed class DcControllabilityFixer : IIssueFixer
  {
    public void FixIssue( string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation )
    {
      using( var productDatabaseAccess = new DBA( pathToDatabaseToUpdate, false, connectionStringTemplate ) )
      {
        try {
          productDatabaseAccess.OpenDBConnection();
          productDatabaseAccess.ExecuteDBNonQuery( "UPDATE LanguageDependentInfo SET LanguageDependentInfoTypeID = 10 WHERE ID = 135 AND LanguageID = 1041" );
        }
        finally {
          // Closes the connection whether or not the update fails; a failure is not caught here
          // and reaches the caller.
          productDatabaseAccess.CloseDBConnection();
        }
      }
    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation )
    {
      // True unless Helper.IsSecondVersionBigger reports the last-opened version as bigger than
      // 3.8.6.1.
      return !Helper.IsSecondVersionBigger( "3.8.6.1", versionInformation.LastOpenendWithDmsVersion );
    }
  }
}
