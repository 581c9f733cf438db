/*
 * Adds the LUMsearch attribute 1300 with internal name "Diameter" to LS_Attribute, together with
 * display texts for six language IDs. It does this only when no LS_Attribute row with the fixed
 * replication ID exists yet. FixIssue opens its own connection, runs the check and the inserts,
 * and closes the connection in finally. Exceptions are not passed to the caller; they are appended
 * to the error list handed to the constructor.
 */
using System.Data;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    internal sealed class LumSearchAttributeAddDiameterFixer : IIssueFixer
    {
        /// <summary>
        /// Created anew on each FixIssue call and null before the first one, which Dispose allows
        /// for.
        /// </summary>
        DBA _dba;
        /// <summary>
        /// List supplied by the caller; this class only appends to it.
        /// </summary>
        private readonly List<ErrorItem> _errors;

        public LumSearchAttributeAddDiameterFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            // An empty or missing path returns silently, without recording an error.
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate)) return;

            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            try
            {
                _dba.OpenDBConnection();

                if (IsDiameterAttributeMissing())
                {
                    InsertDiameterAttribute();
                }
            }
            catch (Exception ex)
            {
                // Failures from opening, checking or inserting all end up here, and inserts that
                // already ran are not undone.
                _errors.Add(new ErrorItem(ex, "Exception ocurred in LumSearchAttributeAddDiameterFixer"));
            }
            finally
            {
                if (_dba.State == System.Data.ConnectionState.Open)
                {
                    _dba.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// Looks the attribute up by replication ID only, not by AttributeID 1300; any row with
        /// that ID counts as present.
        /// </summary>
        private bool IsDiameterAttributeMissing()
        {
            string query = "SELECT * FROM LS_Attribute WHERE ReplicationID = '9e40b171b6f840afa4bb35c3de401aa3'";
            using (var dataTable = _dba.ExecuteDBQuery(query, null, false))
            {
                return dataTable.Rows.Count == 0;
            }
        }

        /// <summary>
        /// Inserts the attribute row first, then one LS_AttributeText row per language, each keyed
        /// by AttributeID 1300. These are separate calls without a transaction. If a text insert
        /// fails, the attribute row stays, and because the existence check looks only at that row,
        /// a later run will not add the missing texts.
        /// </summary>
        private void InsertDiameterAttribute()
        {
            // The parameter names keep the bracket-and-colon form of the placeholders used in the
            // SQL below.
            var attributeParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new("[attributeID:]", System.Data.OleDb.OleDbType.Integer, 1300),
                new("[attributeGroupID:]", System.Data.OleDb.OleDbType.Integer, 74),
                new("[replicationID:]", System.Data.OleDb.OleDbType.VarWChar, "9e40b171b6f840afa4bb35c3de401aa3"),
                new("[internalName:]", System.Data.OleDb.OleDbType.VarWChar, "Diameter"),
                new("[parentID:]", System.Data.OleDb.OleDbType.Integer, 0),
                new("[attributeType:]", System.Data.OleDb.OleDbType.Integer, 1),
            };

            var attributeQuery = "INSERT INTO LS_Attribute (" +
                "AttributeID, AttributeGroupID, ReplicationID, InternalName, ParentID, AttributeType) " +
                "VALUES ([attributeID:], [attributeGroupID:], [replicationID:], [internalName:], [parentID:], [attributeType:])";

            var englishParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new("[attributeID:]", System.Data.OleDb.OleDbType.Integer, 1300),
                new("[languageID:]", System.Data.OleDb.OleDbType.Integer, 0 ),
                new("[displayName:]", System.Data.OleDb.OleDbType.VarWChar, "Diameter" )
            };

            var germanParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new("[attributeID:]", System.Data.OleDb.OleDbType.Integer, 1300),
                new("[languageID:]", System.Data.OleDb.OleDbType.Integer, 1031 ),
                new("[displayName:]", System.Data.OleDb.OleDbType.VarWChar, "Durchmesser" )
            };


            var UKEnglishParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new("[attributeID:]", System.Data.OleDb.OleDbType.Integer, 1300),
                new("[languageID:]", System.Data.OleDb.OleDbType.Integer, 2057 ),
                new("[displayName:]", System.Data.OleDb.OleDbType.VarWChar, "Diameter" )
            };


            var spanishParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new("[attributeID:]", System.Data.OleDb.OleDbType.Integer, 1300),
                new("[languageID:]", System.Data.OleDb.OleDbType.Integer, 1040 ),
                new("[displayName:]", System.Data.OleDb.OleDbType.VarWChar, "Diametro" )
            };

            var russianParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new("[attributeID:]", System.Data.OleDb.OleDbType.Integer, 1300),
                new("[languageID:]", System.Data.OleDb.OleDbType.Integer, 1049 ),
                new("[displayName:]", System.Data.OleDb.OleDbType.VarWChar, "диаметр" )
            };

            var turkishParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new("[attributeID:]", System.Data.OleDb.OleDbType.Integer, 1300),
                new("[languageID:]", System.Data.OleDb.OleDbType.Integer, 1055 ),
                new("[displayName:]", System.Data.OleDb.OleDbType.VarWChar, "çap" )
            };

            // One statement is shared by all six text inserts; only the parameter collection
            // changes between calls.
            var attributeTextQuery = "INSERT INTO LS_AttributeText (AttributeID, LanguageID, DisplayName) VALUES ([attributeID:], [languageID:], [displayName:])";

            _dba.ExecuteDBNonQuery(attributeQuery, attributeParams, false);
            _dba.ExecuteDBNonQuery(attributeTextQuery, englishParams, false);
            _dba.ExecuteDBNonQuery(attributeTextQuery, germanParams, false);
            _dba.ExecuteDBNonQuery(attributeTextQuery, UKEnglishParams, false);
            _dba.ExecuteDBNonQuery(attributeTextQuery, spanishParams, false);
            _dba.ExecuteDBNonQuery(attributeTextQuery, russianParams, false);
            _dba.ExecuteDBNonQuery(attributeTextQuery, turkishParams, false);
        }

        /// <summary>
        /// Passes on the answer of Helper.IsSecondVersionBigger for the last opened version and the
        /// threshold 3.10.3.0.
        /// </summary>
        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            //prior 3.10.3.0 this attribute has not been included in luminairecardcontroller
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.10.3.0");
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}
