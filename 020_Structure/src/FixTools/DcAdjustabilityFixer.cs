/*
 * For every article listed in _ArticleStatus that has a NodeLink to child node 30, replaces that
 * link with links to nodes 28 and 29. FixIssue reads the distinct article IDs, tests each one with
 * IsRotatableAndTiltableSet and rewrites it with RemapDcAdjustability. All of this runs on one
 * connection that is closed after the loop.
 */
using System;
using Dial.Data.OleDatabases;
using StructureEnums;
namespace Structure.FixTools
{
  internal sealed class DcAdjustabilityFixer : IIssueFixer
  {
    public void FixIssue( string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation )
    {
      using( var productDatabaseAccess = new DBA( pathToDatabaseToUpdate, false, connectionStringTemplate ) ) {
        productDatabaseAccess.OpenDBConnection();
        string articleStatusQueryString = "SELECT DISTINCT ArticleID FROM _ArticleStatus";
        using( var articleStatusDataTable = productDatabaseAccess.ExecuteDBQuery( articleStatusQueryString ) ) {
          foreach( var row in articleStatusDataTable.Rows ) {
            int articleNodeId = Convert.ToInt32( ( (System.Data.DataRow)row )["ArticleID"] );
            // Articles without a link to node 30 are left untouched, so once the link is replaced,
            // running the fix again changes nothing.
            if( IsRotatableAndTiltableSet( productDatabaseAccess, articleNodeId ) ) {
              RemapDcAdjustability( productDatabaseAccess, articleNodeId );
            }
          }
          productDatabaseAccess.CloseDBConnection();
        }
      }
    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation ) {
      return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.8.3.1");
    }

    /// <summary>
    /// True when at least one NodeLink row links the article as parent to child node 30.
    /// </summary>
    private bool IsRotatableAndTiltableSet( DBA productDatabaseAccess, int articleNodeId ) {
      var oleDbCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
      oleDbCommandParameters.Add( new OleDatabaseCommandParameter( "[ParentID:]", System.Data.OleDb.OleDbType.Integer, articleNodeId ) );
      oleDbCommandParameters.Add( new OleDatabaseCommandParameter( "[ChildID:]", System.Data.OleDb.OleDbType.Integer, 30) );
      string queryString = "SELECT DISTINCT * FROM NodeLink WHERE ParentID = [ParentID:] AND ChildID = [ChildID:]";
      using( var dataTable = productDatabaseAccess.ExecuteDBQuery( queryString, oleDbCommandParameters ) ) {
        return dataTable.Rows.Count > 0;
      }
    }

    private void RemapDcAdjustability( DBA dba, int articleNodeId )
    {
      // The delete removes every row for this parent and child, including any duplicates of the
      // node 30 link. The two links are then created from the article to 28 and 29, with
      // DealsProducts on both sides.
      string deleteQueryString = "DELETE FROM NodeLink WHERE ParentID = [ParentID:] AND ChildID = [ChildID:]";
      var oleDbCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
      oleDbCommandParameters.Add( new OleDatabaseCommandParameter( "[ParentID:]", System.Data.OleDb.OleDbType.Integer, articleNodeId ) );
      oleDbCommandParameters.Add( new OleDatabaseCommandParameter( "[ChildID:]", System.Data.OleDb.OleDbType.Integer, 30 ) );
      dba.ExecuteDBNonQuery( deleteQueryString, oleDbCommandParameters );
      dba.CreateLink( articleNodeId, TableNames.DealsProducts, 28, TableNames.DealsProducts );
      dba.CreateLink( articleNodeId, TableNames.DealsProducts, 29, TableNames.DealsProducts );
    }
  }
}
