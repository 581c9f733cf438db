/*
 * Sets the DisplayName of attribute 1299 for LanguageID 2057 in LS_AttributeText to 'Dimmable
 * 1..10V', inside a transaction, and records any exception in the shared error list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Structure.FixTools
{
  internal sealed class Dimmable1_10LSFixer : IIssueFixer
  {
    private readonly List<ErrorItem> _errors;
    private string _pathToDatabase;

    public Dimmable1_10LSFixer( List<ErrorItem> errors )
    {
      _errors = errors;
    }

    public void FixIssue( string pathToDatabaseToUpdate,
                          string connectionStringTemplate,
                          DatabaseVersionInformation versionInformation )
    {
      bool databaseWasNull = string.IsNullOrEmpty( pathToDatabaseToUpdate );
      bool databaseDoesNotExist = !System.IO.File.Exists( pathToDatabaseToUpdate );
      // Returns without a record when the path is empty or the file does not exist.
      if( databaseWasNull || databaseDoesNotExist ) {
        return;
      }
      _pathToDatabase = pathToDatabaseToUpdate;
      DBA dba = null;
      try {
        // Created inside try, so a failing constructor is recorded too; dba then stays null, and
        // the null checks below skip every cleanup call.
        dba = new DBA( this._pathToDatabase, false, connectionStringTemplate );
        dba.OpenDBConnection();
        dba.BeginTransaction();
        dba.ExecuteDBNonQuery(
            "UPDATE LS_AttributeText SET DisplayName = 'Dimmable 1..10V' WHERE (AttributeID)=1299 AND (LanguageID)=2057;", null, true );
      }
      catch( Exception exception ) {
        dba?.RollBackTransaction();
        this._errors.Add( new ErrorItem( exception, "Exception occured in Dimmable1_10LSFixer.") );
      }
      finally {
        dba?.EndTransaction();
        if( dba?.State == ConnectionState.Open ) {
          dba?.CloseDBConnection();
        }
        dba?.Dispose();
      }
    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation )
    {
      bool isWrongVersion = Helper.IsSecondVersionBigger( versionInformation.LastOpenendWithDmsVersion, "3.8.2.2" );
      return isWrongVersion;
    }
  }
}
