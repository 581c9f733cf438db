/*
 * Merges lamp-type entries whose text differs only in letter case, keeping the one with the lowest
 * ID. For each extra entry, CleanDuplicates finds the parent nodes of both entries and drops the
 * extra parent's link under node 2. It then repoints every remaining NodeLink from the extra
 * parent to the kept parent. Last, it deletes the extra parent node, its language links and the
 * entry itself. All of this runs on one scoped connection.
 */
using System;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.FixTools
{
  internal sealed class DcLampTypeDuplicatesFixer : IIssueFixer
  {
    public void FixIssue( string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation )
    {
      using( var productDatabaseAccess = new DBA( pathToDatabaseToUpdate, false, connectionStringTemplate ) )
      using( var productScope = new DbaConnectionScope( productDatabaseAccess ) ) {
        var lampTypesInDccfg = productScope.Dba.GetLampTypeList( 0 );
        foreach( var lampType in lampTypesInDccfg ) {
          // The list is read once. Each entry of a group other than the one with the lowest ID is
          // removed when it is visited. Example: IDs 12 and
          // 40 for "LED" and "led" keep 12 and remove 40.
          if( lampTypesInDccfg.Count( l => l.Content.ToLower().Equals( lampType.Content.ToLower() ) ) > 1 ) {
            var idsToCorrect = lampTypesInDccfg
                .Where( l => l.Content.ToLower().Equals( lampType.Content.ToLower() ) ).Select( d => d.ID ).ToArray();
            int correctId = idsToCorrect.Min();
            int badId = lampType.ID;
            if( badId != correctId ) {
              CleanDuplicates( correctId, badId, productScope.Dba );
            }
          }
        }
      }
    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation )
    {
      return Helper.IsSecondVersionBigger( versionInformation.LastOpenendWithDmsVersion, "3.9.0.0" );
    }

    private void CleanDuplicates( int ldiIdCorrect, int ldiIdToDelete, DBA dba )
    {
      int parentIdOfBadId = GetParentId( ldiIdToDelete, dba );
      int parentIdOfCorrectId = GetParentId( ldiIdCorrect, dba );
      // Must run before MapIds; otherwise the node 2 link to the removed parent would be repointed
      // too, giving node 2 a second link to the kept parent if it already has one.
      DeleteFromNodeLinkTable( parentIdOfBadId, dba );
      MapIds( parentIdOfBadId, parentIdOfCorrectId, dba );
      // Runs after MapIds, so no NodeLink row still names the removed parent as child when the
      // node is deleted.
      CleanLinkTables( parentIdOfBadId, dba );
      var deleteParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
      deleteParameters.Add( new OleDatabaseCommandParameter( "[ID:]", System.Data.OleDb.OleDbType.Integer, ldiIdToDelete ) );
      // The entry row is removed last, after CleanLinkTables has deleted its link row under the
      // removed parent.
      dba.ExecuteDBNonQuery( "DELETE FROM LanguageDependentInfo WHERE ID = [ID:]", deleteParameters );
    }

    /// <summary>
    /// Uses only the first link row found; an ID with no row in LanguageDependentInfoLink yields 0.
    /// </summary>
    private int GetParentId( int id, DBA dba )
    {
      var queryString = "SELECT * FROM LanguageDependentInfoLink WHERE ChildID = [ChildID:]";
      var parameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
      parameterCollection.Add( new OleDatabaseCommandParameter( "[ChildID:]", OleDbType.Integer, id ) );
      using( var dataTable = dba.ExecuteDBQuery( queryString, parameterCollection ) ) {
        int parentId = 0;
        if( dataTable.Rows.Count > 0 ) {
          parentId = Convert.ToInt32( dataTable.Rows[0]["ParentID"] );
        }
        return parentId;
      }
    }

    private void DeleteFromNodeLinkTable( int id, DBA dba ) {
      // Only the link whose parent is node 2 is removed; other links to the node are repointed by
      // MapIds.
      var deleteQuery = "DELETE FROM NodeLink WHERE ParentID = 2 AND ChildID = [ChildID:]";
      var parameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
      parameterCollection.Add( new OleDatabaseCommandParameter( "[ChildID:]", OleDbType.Integer, id ) );
      dba.ExecuteDBNonQuery( deleteQuery, parameterCollection );
    }

    private void MapIds( int oldId, int newId, DBA dba )
    {
      var queryString = "UPDATE NodeLink SET ChildID = [NewID:] WHERE ChildID = [ChildID:]";
      var parameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
      parameterCollection.Add( new OleDatabaseCommandParameter( "[NewID:]", OleDbType.Integer, newId ) );
      parameterCollection.Add( new OleDatabaseCommandParameter( "[ChildID:]", OleDbType.Integer, oldId ) );
      dba.ExecuteDBNonQuery( queryString, parameterCollection );
    }

    private void CleanLinkTables( int id, DBA dba )
    {
      var deleteFromNodes = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
      deleteFromNodes.Add( new OleDatabaseCommandParameter( "[ID:]", System.Data.OleDb.OleDbType.Integer, id ) );
      dba.ExecuteDBNonQuery( "DELETE FROM Node WHERE ID = [ID:]", deleteFromNodes );
      // Deletes every language link whose parent is the removed node, including the link to the
      // entry being merged away.
      dba.ExecuteDBNonQuery( "DELETE FROM LanguageDependentInfoLink WHERE ParentID = [ID:]", deleteFromNodes );
    }
  }
}
