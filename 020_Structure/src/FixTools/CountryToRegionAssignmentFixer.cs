/*
 * Removes the country with code CH from the region named Africa and saves that region, appending
 * any exception to a caller-supplied error list instead of throwing. FixIssue builds the database
 * object from the path, then opens the connection, edits the region and closes the connection in
 * finally. The object stays in _dba, so Dispose releases it after FixIssue has run.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

namespace Structure.FixTools
{
  public sealed class CountryToRegionAssignmentFixer : IIssueFixer, IDisposable
  {
    private DBA _dba;
    private List<ErrorItem> _errors;

    public CountryToRegionAssignmentFixer( List<ErrorItem> errors )
    {
      _errors = errors;
    }

    public void FixIssue( string pathToDatabaseToUpdate,
                          string connectionStringTemplate,
                          DatabaseVersionInformation versionInformation )
    {
      InitializeFixer( pathToDatabaseToUpdate, connectionStringTemplate );
      RemoveReferenceBetweenAfricaAndSwitzerland();
    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation )
    {
      // True unless Helper.IsSecondVersionBigger reports the last-opened version as bigger than
      // 3.10.2.0.
      return !Helper.IsSecondVersionBigger( "3.10.2.0", versionInformation.LastOpenendWithDmsVersion );
    }

    private void InitializeFixer( string databasePath,
                                  string connectionStringTemplate )
    {
      bool databasePathIsEmpty = string.IsNullOrEmpty( databasePath );
      // An empty path leaves _dba null; the later OpenDBConnection call then throws, and that
      // exception ends up in _errors.
      if( databasePathIsEmpty ) {
        return;
      }
      _dba = new DBA( databasePath, false, connectionStringTemplate );
    }

    private void RemoveReferenceBetweenAfricaAndSwitzerland()
    {
      try {
        _dba.OpenDBConnection();
        var regions = _dba.GetAllRegions( false );
        // Matched on the name returned by GetName(0) and compared exactly, so a differently cased
        // name is not found.
        var africanRegion = regions.FirstOrDefault( x => x.GetName( 0 ) == "Africa" );
        if( africanRegion != null ) {
          RemoveSwitzerlandFromAfricaAndSaveRegion( africanRegion );
        }
      }
      catch( Exception exception ) {
        this._errors.Add( new ErrorItem( exception, "Exception occured in RemoveReferenceBetweenAfricaAndSwitzerland()" ) );
      }
      finally {
        this._dba?.CloseDBConnection();
      }
    }

    private void RemoveSwitzerlandFromAfricaAndSaveRegion( Region africanRegion )
    {
      var switzerland = africanRegion.Countries.FirstOrDefault( x => x.CountryCode == "CH" );
      if( switzerland != null ) {
        africanRegion.Countries.Remove( switzerland );
        // Saved only when CH was present, so a second run writes nothing.
        this._dba.SaveRegion( africanRegion, true );
      }
    }

    public void Dispose()
    {
      _dba?.Dispose();
    }
  }
}
