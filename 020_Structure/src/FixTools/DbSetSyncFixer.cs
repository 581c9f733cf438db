/*
 * Gives fixers a shared step that copies template rows into a product table when the product lacks
 * them. The core overload reads the insert columns of every template row. It builds a check query
 * with the values written into its text and an insert query that binds them as parameters, and it
 * inserts only when the check finds no product row. The three shorter overloads fill in ID as the
 * id column or reuse the insert columns as check columns.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
  internal abstract class DbSetSyncFixer : IIssueFixer
  {
    public abstract void FixIssue(
      string pathToDatabaseToUpdate,
      string connectionStringTemplate,
      DatabaseVersionInformation versionInformation );

    public abstract bool UpdateRequired( DatabaseVersionInformation versionInformation );

    protected void SyncTableIfDbSetsAreMissing( DBA prod, DBA tpl, string table, string idColumnn,
                                                string[] insertColumns ) {
      SyncTableIfDbSetsAreMissing( prod, tpl, table, idColumnn, insertColumns, insertColumns );
    }

    protected void SyncTableIfDbSetsAreMissing( DBA prod, DBA tpl, string table,
                                                string[] insertColumns ) {
      SyncTableIfDbSetsAreMissing( prod, tpl, table, "ID", insertColumns, insertColumns );
    }

    protected void SyncTableIfDbSetsAreMissing( DBA prod, DBA tpl, string table,
                                                string[] checkColumns, string[] insertColumns ) {
      SyncTableIfDbSetsAreMissing( prod, tpl, table, "ID", checkColumns, insertColumns );
    }

    /// <summary>
    /// Example: DA_Type with insert and check columns ID, Name and a template row 5, O'Neil gives
    /// the check SELECT * FROM DA_Type WHERE ID=5 AND Name='O''Neil' AND  1; and the insert INSERT
    /// INTO DA_Type(ID, Name) VALUES ([ID:], [Name:]);.
    /// </summary>
    protected void SyncTableIfDbSetsAreMissing( DBA prod, DBA tpl, string table, string idColumnn,
                                                string[] checkColumns, string[] insertColumns ) {
      string cols = string.Join( ", ", insertColumns );
      string q = "SELECT " + cols + " FROM " + table;
      using( var reader = tpl.ExecuteDBQuery( q ) ) {
        foreach( DataRow srcRow in reader.Rows ) {
          string insertQ = "INSERT INTO " + table + "(" + cols + ") VALUES (";
          string checkQ = "SELECT * FROM " + table + " WHERE ";

          var oleDbCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
          var paramPlaces = new string[insertColumns.Length];

          for( int i = 0; i < insertColumns.Length; i++ ) {
            string insertColumn = insertColumns[i];
            object val = srcRow[insertColumn];
            string valStr = val.ToString();
            // Values that are neither string nor int are bound as Double. Only the check query
            // inlines values: strings are quoted with quotes doubled (O'Neil becomes 'O''Neil'),
            // null values are checked with IS NULL, and other values use ToString.
            OleDbType valType = OleDbType.Double;

            // The bracketed name is both the placeholder written into the insert text and the
            // parameter name, so the two must match.
            paramPlaces[i] = "[" + insertColumn + ":]";

            if( val is string ) {
              valType = OleDbType.WChar;
              valStr = "'" + valStr.Replace( "'", "''" ) + "'";
            }
            else if( val is int ) {
              valType = OleDbType.Integer;
            }

            oleDbCommandParameters.Add( new OleDatabaseCommandParameter( paramPlaces[i], valType, val ) );
            bool isCheckColumn = checkColumns.Contains( insertColumns[i] );
            if( isCheckColumn ) {
              checkQ += insertColumns[i] + ( val == null || val is DBNull ? " IS NULL" : "=" + valStr ) + " AND ";
            }
          }

          // Every check clause ends in AND, so a constant 1 closes the WHERE; with no check
          // columns the query becomes WHERE  1 and matches any row.
          checkQ += " 1;";
          insertQ += string.Join( ", ", paramPlaces );
          insertQ += ");";

          var checkRes = prod.ExecuteDBQuery( checkQ, null, true );
          try {
            if( checkRes.Rows.Count == 0 ) {
              // Only when the id column is ID and the template row did not supply it: the next
              // free ID is bound as an extra parameter, and the insert is rebuilt with ID appended
              // to both lists.
              bool idColumnWasNotIncluded = !insertColumns.Any( x => x.Equals( "ID" ) ) && idColumnn == "ID";
              if( idColumnWasNotIncluded ) {
                int maxId = prod.GetNextFreeID( table, idColumnn, true );
                oleDbCommandParameters.Add( new OleDatabaseCommandParameter( "ID:", OleDbType.Integer, maxId ) );
                insertQ = "INSERT INTO " + table + "(" + cols + ", ID) VALUES (";
                insertQ += string.Join( ", ", paramPlaces );
                insertQ += ", [ID:]);";
              }
              prod.ExecuteDBNonQuery( insertQ, oleDbCommandParameters, true );
            }
          }
          finally {
            checkRes?.Dispose();
          }
        }
      }
    }
  }
}
