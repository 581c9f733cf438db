/*
 * Sets DialDefined to '1' on every Information row with InformationTypeID 51, inside a
 * transaction, for databases last opened within a version range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Structure.FixTools
{
  public sealed class DialDefinedinfoFixer : IIssueFixer
  {
    private readonly List<ErrorItem> _errors;
    private string _pathToDatabase;

    public DialDefinedinfoFixer( List<ErrorItem> errors )
    {
      _errors = errors;
    }

    public void FixIssue( string pathToDatabaseToUpdate,
                          string connectionStringTemplate,
                          DatabaseVersionInformation versionInformation )
    {
      bool databaseWasNull = string.IsNullOrEmpty( pathToDatabaseToUpdate );
      bool databaseDoesNotExist = !System.IO.File.Exists( pathToDatabaseToUpdate );
      // An empty path or a file that does not exist is skipped quietly, with nothing added to
      // _errors.
      if( databaseWasNull || databaseDoesNotExist ) {
        return;
      }
      _pathToDatabase = pathToDatabaseToUpdate;
      using( var dba = new DBA( this._pathToDatabase, false, connectionStringTemplate ) ) {
        try {
          dba.OpenDBConnection();
          dba.BeginTransaction();
          dba.ExecuteDBNonQuery(
              "UPDATE Information SET DialDefined = '1' WHERE (InformationTypeID)=51;", null, true );
        }
        catch( Exception exception ) {
          // On failure the transaction is rolled back and the exception is recorded for the caller
          // instead of thrown.
          dba.RollBackTransaction();
          this._errors.Add( new ErrorItem( exception, "Exception occured in DialDefinedinfoFixer.") );
        }
        finally {
          dba.EndTransaction();
          // The close runs only when the state is Open, so it is skipped for a connection that
          // never opened.
          if( dba.State == ConnectionState.Open ) {
            dba.CloseDBConnection();
          }
        }
      }

    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation )
    {
      bool isWrongVersion = Helper.IsSecondVersionBigger( versionInformation.LastOpenendWithDmsVersion, "3.8.1.0" )
                            && !Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.7.2.1");
      return isWrongVersion;
    }
  }
}
