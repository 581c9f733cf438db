/*
 * Deletes every LS_AttributeValues row whose attribute belongs to an attribute group with
 * InternalName MountingType. FixIssue opens the product connection and reads the matching group
 * IDs. It then collects the attribute IDs of those groups and deletes their values one attribute
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
  internal sealed class DeleteLsMountingTypeAttributes : IIssueFixer
  {
    public void FixIssue( string pathToDatabaseToUpdate, string connectionStringTemplate,
                          DatabaseVersionInformation versionInformation ) {
      using( var productDatabaseAccess = new DBA( pathToDatabaseToUpdate, false, connectionStringTemplate ) ) {
        productDatabaseAccess.OpenDBConnection();
        using( var attributeGroupId = GetAttributeGroupId( productDatabaseAccess, "MountingType" ) ) {
          List<int> ls_Attributes = GetLS_Attributes( attributeGroupId, productDatabaseAccess );
          // A failing delete ends the loop; the exception is caught without being recorded, and
          // the connection is closed in finally either way.
          try {
            foreach( var ls_attribute in ls_Attributes ) {
              string sqlCommand = $"DELETE FROM LS_AttributeValues WHERE AttributeID = {ls_attribute};";
              productDatabaseAccess.ExecuteDBNonQuery( sqlCommand, null, true );
            }
          }
          catch( Exception ) {
          }
          finally {
            productDatabaseAccess.CloseDBConnection();
          }
        }
      }
    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation ) {
      return Helper.IsSecondVersionBigger( versionInformation.LastOpenendWithDmsVersion, "3.8.5.1" );
    }

    /// <summary>
    /// Returns the query's DataTable to the caller, which owns and disposes it; a name matching no
    /// group yields an empty table and so no deletions.
    /// </summary>
    private static System.Data.DataTable GetAttributeGroupId( DBA dba, string groupName ) {
      using( var productScope = new DbaConnectionScope( dba ) ) {
        string sqlCommand = "SELECT AttributeGroupID FROM LS_AttributeGroup WHERE InternalName = [InternalName:];";
        var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
        parameters.Add( new OleDatabaseCommandParameter( "[InternalName:]", OleDbType.WChar, groupName ) );
        return productScope.Dba.ExecuteDBQuery( sqlCommand, parameters );
      }
    }

    private List<int> GetLS_Attributes( System.Data.DataTable attributeGroupId, DBA productDatabaseAccess ) {
      var ls_attributes = new List<int>();
      using( var productScope = new DbaConnectionScope( productDatabaseAccess ) ) {
        try {
          foreach( System.Data.DataRow dataRow in attributeGroupId.Rows ) {
            // The column selected is AttributeGroupID but is read as AttributeGroupId; DataRow
            // name lookup falls back to a case-insensitive match. Group 7 gives WHERE
            // AttributeGroupId = 7;.
            string queryString = $"SELECT AttributeID FROM LS_Attribute WHERE AttributeGroupId = {dataRow["AttributeGroupId"]};";
            using( var dataTable = productScope.Dba.ExecuteDBQuery( queryString ) ) {
              var attributeIds = dataTable.Rows.OfType<System.Data.DataRow>().Select(row => row["AttributeID"]).Cast<int>().ToList();

              ls_attributes.AddRange( attributeIds );
            }
          }
        }
        catch( Exception e ) {
          Console.WriteLine( e );
        }
        return ls_attributes;
      }
    }
  }
}
