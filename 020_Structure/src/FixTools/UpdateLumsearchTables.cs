namespace Structure.FixTools
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Linq;

    using Dial.Data.OleDatabases;

    /// <summary>
    /// Upgrade step that rebuilds the Lumsearch attribute tables of a product database from a
    /// template database, then re-points stored attribute values at the new attribute ids by
    /// matching replication ids.
    /// </summary>
    internal sealed class UpdateLumsearchTables : IIssueFixer
    {
        /// <summary>
        /// Steps with a reporting catch append here instead of throwing, so the caller has to
        /// inspect this list after FixIssue returns to learn whether every step succeeded.
        /// </summary>
        private readonly List<ErrorItem> _errors;
        private readonly string _pathToTemplateDatabase;

        public UpdateLumsearchTables(string pathToTemplateDatabase, List<ErrorItem> errors)
        {
            _pathToTemplateDatabase = pathToTemplateDatabase;
            _errors = errors;
        }

        /// <remarks>
        /// Consider the following relevant facts.
        /// 1. Usually, for instance when importing an article package (with package input file), replication ids are used to calculate values of inside
        /// tables ids, e.g. AttributeId and AttributeGroup. These ids are not stable, i.e. they vary between different databases and template could be
        /// updated due to Lumsearch database updates.
        /// 2. When having a look at template ids (TemplateDb.mdb) and real ids (e.g. result of importing Structure.mdb) they seem to be the same but in
        /// fact they aren't.
        /// </remarks>
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            // The order of the steps below matters. Old values must be read while the old
            // LS_Attribute still exists. Remapping can only run after the template attributes have
            // been inserted.
            using (var productDba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                productDba.OpenDBConnection();

                List<Tuple<int, int, string>> lsAttributeValues;
                // Must run before CreateLumSearchTables, because the replication id of each old
                // attribute id is only available from the old LS_Attribute, which that step drops.
                this.ReadOldLsAttributeValues(productDba, out lsAttributeValues);

                this.CreateLumSearchTables(productDba);
                this.FillLumSearchTables(productDba, this._pathToTemplateDatabase, connectionStringTemplate);
                // Runs after the fill, so LS_Attribute already holds the template ids that the
                // stored replication ids are matched against.
                this.MapLsAttributeValues(productDba, lsAttributeValues);
                // The return value is ignored, and this method records nothing in _errors.
                this.SetIndexForLumsearchValues(productDba);

                productDba.CloseDBConnection();
            }
        }

        /// <summary>
        /// Applies to every database whose previous version is 22 or lower; for example, 22 runs
        /// the step and 23 does not.
        /// </summary>
        public bool UpdateRequired(DatabaseVersionInformation versionInformation) 
            => 22 >= versionInformation.PreviousDatabaseVersion;

        /// <summary>
        /// Opens the specified database and reads the <c>LS_AttributeValues.AttributeId</c> values together with the
        /// article node id and the replication id of the attribute.
        /// </summary>
        /// <param name="productDba">Contains the important value <c>AttributeId</c> of the table LS_AttributeValues.</param>
        /// <param name="lsAttributeValues">Receives the tuples (article node id, attribute id, replication id).</param>
        private void ReadOldLsAttributeValues(DBA productDba, out List<Tuple<int, int, string>> lsAttributeValues)
        {
            var tuples = new List<Tuple<int, int, string>>();

            // If the read fails partway, the tuples collected so far are still handed back, so
            // MapLsAttributeValues then remaps only those rows.
            try
            {
                using (DataTable lsAttributeValuesTable = productDba.ExecuteDBQuery("SELECT ArticleNodeID, AttributeID FROM LS_AttributeValues;"))
                {
                    foreach (DataRow row in lsAttributeValuesTable.Rows)
                    {
                        var articleNodeId = Convert.ToInt32(row[0]);
                        var lsAttributeId = Convert.ToInt32(row[1]);

                        // One lookup is made per value row, so N value rows cost N + 1 queries.
                        string sqlStatementGetReplicationId = "SELECT ReplicationID FROM LS_Attribute WHERE AttributeID = [AttributeID:];";
                        var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                             {
                                                 new OleDatabaseCommandParameter(
                                                     "[AttributeID:]", OleDbType.Integer, lsAttributeId)
                                             };

                        using (var lsAttributeTable = productDba.ExecuteDBQuery(
                            sqlStatementGetReplicationId, parameters))
                        {
                            // Value rows whose attribute id has no LS_Attribute row produce no
                            // tuple and keep their old id.
                            if (lsAttributeTable.Rows.Count > 0)
                            {
                                var replicationId = lsAttributeTable.Rows[0][0].ToString();
                                tuples.Add(new Tuple<int, int, string>(articleNodeId, lsAttributeId, replicationId));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in ReadOldLsAttributeValues()."));
            }

            lsAttributeValues = tuples;
        }

        /// <summary>
        /// Drops the lumsearch tables of the product database if they exist and recreates them.
        /// </summary>
        /// <param name="dba">
        /// The database of the product.
        /// </param>
        private void CreateLumSearchTables(DBA dba)
        {
            // A failure here is recorded and the run continues, so later steps may meet tables
            // that were only partly dropped or created.
            try
            {
                var tablesFound = new List<string>();

                // look for maybe existing lumsearch tables        
                var restrictions = new string[] { null, null, null, "TABLE" };
                // Restricting TABLE_TYPE to "TABLE" lists user tables only; item 2 of each schema
                // row is TABLE_NAME.
                var schemaTables = ((DbConnection)dba.OleDbConnection).GetSchema("Tables", restrictions);
                tablesFound.AddRange(schemaTables.Rows.Cast<DataRow>().Select(row => row.ItemArray[2].ToString()));

                // remove the lumsearch tables if existing to recreate them
                if (tablesFound.Contains("LS_Attribute"))
                {
                    // Dropping discards the old attribute ids. ReadOldLsAttributeValues must
                    // already have saved their replication ids.
                    dba.ExecuteDBNonQuery("DROP TABLE LS_Attribute;");
                }

                if (tablesFound.Contains("LS_AttributeText"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeText;");
                }

                if (tablesFound.Contains("LS_AttributeGroup"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeGroup;");
                }

                if (tablesFound.Contains("LS_AttributeGroupText"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeGroupText;");
                }

                if (tablesFound.Contains("LS_AttributeTemplate"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeTemplate;");
                }

                if (tablesFound.Contains("LS_AttributeTemplateValues"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeTemplateValues;");
                }

                // create the Lumsearch tables of the template database
                dba.ExecuteDBNonQuery(
                    "CREATE TABLE LS_Attribute (AttributeID Long, AttributeGroupId Long, ReplicationId VarChar(255), InternalName VarChar(255), ParentId Long, AttributeType Long, DataMiningKeywords VarChar(255));");
                // The column lists of these tables match the INSERT statements in
                // UpdateLsGroupsTable and UpdateLsAttributesTable.
                dba.ExecuteDBNonQuery(
                    "CREATE TABLE LS_AttributeText (AttributeID Long, LanguageID Long, DisplayName VarChar(255));");
                dba.ExecuteDBNonQuery(
                    "CREATE TABLE LS_AttributeGroup (AttributeGroupID Long, ReplicationId VarChar(255), InternalName VarChar(255));");
                dba.ExecuteDBNonQuery(
                    "CREATE TABLE LS_AttributeGroupText (AttributeGroupID Long, LanguageID Long, DisplayName VarChar(255));");

                // LS_AttributeValues is never dropped, because it holds the article data that
                // MapLsAttributeValues rewrites. It is only created when missing.
                if (!tablesFound.Contains("LS_AttributeValues"))
                {
                    dba.ExecuteDBNonQuery(
                        "CREATE TABLE LS_AttributeValues (ArticleNodeId Long, AttributeID Long, TextValue Text, MinValue Double, MaxValue Double, SingleValue Double, DataState Long, IsDataMined Long, DataMinerVersion Long);");
                }

                // Validate that LS_AttributeValues has all necessary columns
                // If table exists but missing columns, the validation query will fail
                try
                {
                    // A table created just above always passes this probe. Only a table kept from
                    // an older layout can fail it and get the two columns added.
                    using (var validationTable = dba.ExecuteDBQuery(
                        "SELECT IsDataMined, DataMinerVersion FROM LS_AttributeValues;",
                        null,
                        false))
                    {
                        // Validation query succeeded, table has all required columns
                    }
                }
                catch (Exception)
                {
                    // If columns don't exist, add them (e.g. for the LS_AttributeValues which already existed)
                    dba.ExecuteDBNonQuery("ALTER TABLE LS_AttributeValues ADD IsDataMined long, DataMinerVersion long;");
                }
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in CreateLumSearchTables()."));
            }
        }

        /// <summary>
        /// Fills the lumsearch tables with the tables of the template database.
        /// </summary>
        private void FillLumSearchTables(
            DBA productDba, string templateDatabase, string connectionStringTemplate)
        {
            // The template is opened with the same connection string template as the product
            // database.
            using (var templateDba = new DBA(templateDatabase, false, connectionStringTemplate))
            {
                templateDba.OpenDBConnection();

                try
                {
                    // Groups are copied before the attributes that refer to them through
                    // AttributeGroupID.
                    this.UpdateLsGroupsTable(productDba, templateDba);
                    this.UpdateLsAttributesTable(productDba, templateDba);
                }
                catch (Exception ex)
                {
                    _errors.Add(new ErrorItem(ex, "Exception occured in FillLumSearchTables()."));
                }
                finally
                {
                    templateDba.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// Updates the LS_AttributeGroup and LS_AttributeGroupText table of the database. Updates only those
        /// entries that were not found in the database to update. After updateing these tables, the Ids seem to be
        /// the same as in the template database.
        /// </summary>
        private void UpdateLsGroupsTable(DBA productDatabaseAccess, DBA templateDba)
        {
            var lsAttributeGroupReplicationIds = new List<string>();

            // A failure stops copying at the failing row. Rows inserted before it stay, and
            // the failure is recorded in _errors.
            try
            {
                const string sqlStatement = "SELECT * FROM LS_AttributeGroup";

                using (DataTable lsAttributeGroupTemplateTable = templateDba.ExecuteDBQuery(sqlStatement))
                using (DataTable lsAttributeGroupTable = productDatabaseAccess.ExecuteDBQuery(sqlStatement))
                {
                    foreach (DataRow row in lsAttributeGroupTable.Rows)
                    {
                        lsAttributeGroupReplicationIds.Add(Convert.ToString(row["ReplicationID"]));
                    }

                    // The group id seem to be different in both tables so they must be handled
                    // separately for each Lumsearch update.
                    foreach (DataRow groupTemplateTableRow in lsAttributeGroupTemplateTable.Rows)
                    {
                        // The product table was just recreated empty, so every template row is
                        // inserted with its id copied verbatim. Afterwards, product group ids
                        // equal template group ids.
                        string sqlStatement2 =
                            "INSERT INTO LS_AttributeGroup (AttributeGroupID, ReplicationID, InternalName) VALUES ([AttributeGroupID:], [ReplicationID:], [InternalName:]);";
                        var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                             {
                                                 new OleDatabaseCommandParameter(
                                                     "[AttributeGroupID:]",
                                                     OleDbType.Integer,
                                                     groupTemplateTableRow["AttributeGroupID"]),
                                                 new OleDatabaseCommandParameter(
                                                     "[ReplicationID:]",
                                                     OleDbType.VarChar,
                                                     groupTemplateTableRow["ReplicationID"]),
                                                 new OleDatabaseCommandParameter(
                                                     "[InternalName:]",
                                                     OleDbType.VarChar,
                                                     groupTemplateTableRow["InternalName"])
                                             };

                        productDatabaseAccess.ExecuteDBNonQuery(sqlStatement2, parameters);

                        string sqlStatement3 =
                            "SELECT * FROM LS_AttributeGroupText WHERE AttributeGroupID = [AttributeGroupId:];";
                        string sqlStatement4 =
                            "INSERT INTO LS_AttributeGroupText (AttributeGroupID, LanguageID, DisplayName) VALUES ([AttributeGroupID:], [LanguageID:], [DisplayName:]);";
                        var selectParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                               {
                                                   new OleDatabaseCommandParameter(
                                                       "[AttributeGroupId:]",
                                                       OleDbType.Integer,
                                                       groupTemplateTableRow["AttributeGroupID"])
                                               };
                        // Texts are selected by the template group id, and that same id is written
                        // to the product, so each text stays linked to its group.
                        using (DataTable lsAttributeGroupTextTemplateTable = templateDba.ExecuteDBQuery(
                            sqlStatement3, selectParams))
                        {
                            foreach (DataRow groupTextRow in lsAttributeGroupTextTemplateTable.Rows)
                            {
                                var insertParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                                       {
                                                           new OleDatabaseCommandParameter(
                                                               "[AttributeGroupID:]",
                                                               OleDbType.Integer,
                                                               groupTextRow["AttributeGroupID"]),
                                                           new OleDatabaseCommandParameter(
                                                               "[LanguageID:]",
                                                               OleDbType.Integer,
                                                               groupTextRow["LanguageID"]),
                                                           new OleDatabaseCommandParameter(
                                                               "[DisplayName:]",
                                                               OleDbType.VarChar,
                                                               groupTextRow["DisplayName"])
                                                       };
                                productDatabaseAccess.ExecuteDBNonQuery(
                                    sqlStatement4, insertParams);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in UpdateLsGroupsTable()."));
            }
        }

        /// <summary>
        /// Updates the LS_Attribute and LS_AttributeText table of the database. Updates only those
        /// entries that were not found in the database to update. After updateing these tables, the Ids seem to be
        /// the same as in the template database.
        /// </summary>
        private void UpdateLsAttributesTable(DBA productDatabaseAccess, DBA templateDba)
        {
            var lsAttributeReplicationIds = new List<string>();

            // As with the groups, a failure stops copying at the failing row and is recorded in
            // _errors.
            try
            {
                // Template rows are copied with their AttributeID unchanged. MapLsAttributeValues
                // relies on that when it looks ids up by replication id.
                const string sqlStatement = "SELECT * FROM LS_Attribute;";
                string sqlStatement2 =
                    "INSERT INTO LS_Attribute (AttributeID, AttributeGroupID, ReplicationID, InternalName, ParentID, AttributeType, DataMiningKeywords) VALUES ([AttributeID:], [AttributeGroupID:], [ReplicationID:], [InternalName:], [ParentID:], [AttributeType:], [DataMiningKeywords:]);";

                using (DataTable lsAttributeTemplateTable = templateDba.ExecuteDBQuery(sqlStatement))
                using (DataTable lsAttributeTable = productDatabaseAccess.ExecuteDBQuery(sqlStatement))
                {
                    foreach (DataRow row in lsAttributeTable.Rows)
                    {
                        lsAttributeReplicationIds.Add(Convert.ToString(row["ReplicationID"]));
                    }

                    // The group id seem to be different in both tables so they must be handled
                    // separately for each Lumsearch update.
                    foreach (DataRow templateTableRow in lsAttributeTemplateTable.Rows)
                    {
                        // Add all possible values to the query, otherwise the insert statement will fail due to OleDb restriction.
                        var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                             {
                                                 new OleDatabaseCommandParameter(
                                                     "[AttributeID:]",
                                                     OleDbType.Integer,
                                                     templateTableRow["AttributeID"]),
                                                 new OleDatabaseCommandParameter(
                                                     "[AttributeGroupID:]",
                                                     OleDbType.Integer,
                                                     templateTableRow["AttributeGroupID"]),
                                                 new OleDatabaseCommandParameter(
                                                     "[ReplicationID:]",
                                                     OleDbType.VarChar,
                                                     templateTableRow["ReplicationID"]),
                                                 new OleDatabaseCommandParameter(
                                                     "[InternalName:]",
                                                     OleDbType.VarChar,
                                                     templateTableRow["InternalName"]),
                                                 new OleDatabaseCommandParameter(
                                                     "[ParentID:]", OleDbType.Integer, templateTableRow["ParentID"]),
                                                 new OleDatabaseCommandParameter(
                                                     "[AttributeType:]",
                                                     OleDbType.Integer,
                                                     templateTableRow["AttributeType"]),
                                                 new OleDatabaseCommandParameter(
                                                     "[DataMiningKeywords:]",
                                                     OleDbType.VarChar,
                                                     templateTableRow["DataMiningKeywords"])
                                             };
                        productDatabaseAccess.ExecuteDBNonQuery(sqlStatement2, parameters);

                        // The template id is reused for the text rows, so each copied text points
                        // at the attribute just inserted.
                        int attributeId = Convert.ToInt32(templateTableRow["AttributeID"]);
                        string sqlStatement3 = 
                            "SELECT * FROM LS_AttributeText WHERE AttributeID = [AttributeId:];";
                        var selectParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                               {
                                                   new OleDatabaseCommandParameter(
                                                       "[AttributeId:]", OleDbType.Integer, attributeId)
                                               };
                        using (DataTable lsAttributeTextTemplateTable = templateDba.ExecuteDBQuery(
                            sqlStatement3, selectParams))
                        {
                            // The column order here differs from the CREATE statement. The
                            // parameters below follow the placeholder order of this statement.
                            string sqlStatement4 =
                                "INSERT INTO LS_AttributeText (AttributeID, DisplayName, LanguageID) VALUES ([AttributeID:], [DisplayName:], [LanguageID:]);";
                            foreach (DataRow attributeRow in lsAttributeTextTemplateTable.Rows)
                            {
                                var insertParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                                       {
                                                           new OleDatabaseCommandParameter(
                                                               "[AttributeID]",
                                                               OleDbType.Integer,
                                                               attributeId),
                                                           new OleDatabaseCommandParameter(
                                                               "[DisplayName:]",
                                                               OleDbType.VarChar,
                                                               attributeRow["DisplayName"]),
                                                           new OleDatabaseCommandParameter(
                                                               "[LanguageID:]",
                                                               OleDbType.Integer,
                                                               attributeRow["LanguageID"])
                                                       };
                                productDatabaseAccess.ExecuteDBNonQuery(
                                    sqlStatement4, insertParams);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in UpdateLsAttributesTable()."));
            }
        }

        /// <summary>
        ///  New LS_Attribute.AttributeID values seems to be created due to the general relational
        ///  assignment of the input xml file. The same values are used although the corresponding replicationIDs have
        ///  been proofen to be different.
        ///  The table contains again the correct replicationIDs for each article node.
        ///  The old values must be replaced with values from LS_Attributes with the same replicationId.
        /// </summary>
        /// <param name="productDba">Connection destination</param>
        /// <param name="lsAttributeValues">Contains the mapping from former AttributeId's to new ones from the
        /// <table>LS_Attribute</table> table.
        /// </param>
        private void MapLsAttributeValues(DBA productDba, List<Tuple<int, int, string>> lsAttributeValues)
        {
            try
            {
                var pendingIds = new List<int>();
                int tempBase;
                using (DataTable maxTable = productDba.ExecuteDBQuery("SELECT MAX(AttributeID) FROM LS_AttributeValues;"))
                {
                    object maxValue = maxTable.Rows[0][0];
                    tempBase = (maxValue == DBNull.Value ? 0 : Convert.ToInt32(maxValue)) + 1;
                }

                // An empty list leaves LS_AttributeValues untouched.
                foreach (Tuple<int, int, string> tuple in lsAttributeValues)
                {
                    int articleNodeId = tuple.Item1;
                    int lsAttributeId = tuple.Item2;
                    string replicationId = tuple.Item3;

                    // If several attributes share a replication id, only the first row returned is
                    // used.
                    string sqlStatement2 = "SELECT AttributeID FROM LS_Attribute WHERE ReplicationID = [ReplicationID:];";
                    var selectParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                           {
                                               new OleDatabaseCommandParameter(
                                                   "[ReplicationID:]", OleDbType.VarChar, replicationId)
                                           };
                    using (DataTable lsAttributeTable = productDba.ExecuteDBQuery(
                        sqlStatement2, selectParams))
                    {
                        // A replication id that is missing from the new LS_Attribute leaves the
                        // value row with its old id.
                        if (lsAttributeTable.Rows.Count > 0)
                        {
                            int newAttributeId = Convert.ToInt32(lsAttributeTable.Rows[0][0]);
                            // Ids that are already equal are skipped, so unchanged rows are not
                            // rewritten.
                            if (newAttributeId != lsAttributeId)
                            {
                                int tempIndex = pendingIds.IndexOf(newAttributeId);
                                if (tempIndex < 0)
                                {
                                    pendingIds.Add(newAttributeId);
                                    tempIndex = pendingIds.Count - 1;
                                }

                                // Matching on both ArticleNodeID and the old AttributeID confines
                                // the update to the value rows of this tuple's article.
                                string sqlStatement3 =
                                    "UPDATE LS_AttributeValues SET AttributeID = [NewAttributeId:] WHERE ArticleNodeID = [ArticleNodeID:] AND AttributeID = [OldAttributeID:];";
                                var updateParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                                       {
                                                           new OleDatabaseCommandParameter(
                                                               "[NewAttributeId:]",
                                                               OleDbType.Integer,
                                                               tempBase + tempIndex),
                                                           new OleDatabaseCommandParameter(
                                                               "[ArticleNodeID:]", OleDbType.Integer, articleNodeId),
                                                           new OleDatabaseCommandParameter(
                                                               "[OldAttributeID:]", OleDbType.Integer, lsAttributeId)
                                                       };
                                productDba.ExecuteDBNonQuery(sqlStatement3, updateParams);
                            }
                        }
                    }
                }

                // Rows were first moved to ids above every existing one, so no remapped row could
                // match a later tuple's old id. Now they receive their final ids.
                for (int i = 0; i < pendingIds.Count; i++)
                {
                    var finalParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                          {
                                              new OleDatabaseCommandParameter(
                                                  "[NewAttributeId:]", OleDbType.Integer, pendingIds[i]),
                                              new OleDatabaseCommandParameter(
                                                  "[TempAttributeId:]", OleDbType.Integer, tempBase + i)
                                          };
                    productDba.ExecuteDBNonQuery(
                        "UPDATE LS_AttributeValues SET AttributeID = [NewAttributeId:] WHERE AttributeID = [TempAttributeId:];",
                        finalParams);
                }
            }
            catch (Exception ex)
            {
                // A failure aborts the remaining remapping. Rows updated before it keep the ids
                // written so far.
                _errors.Add(new ErrorItem(ex, "Exception occured in MapLsAttributeValues()."));
            }
        }

        /// <summary>
        /// Checks if there exists an index for the lumsearch values to improve the preformance. If there is no index available the
        /// index is created.
        /// </summary>
        /// <param name="productDatabaseAccess">The DBa that can access the database</param>
        /// <returns>Returns <c>true</c> if an indes is available.</returns>
        private bool SetIndexForLumsearchValues(DBA productDatabaseAccess)
        {
            // The method returns true when the index already existed, or when the CREATE reported
            // more than 0 affected rows. It returns false after an exception.
            bool indexError = false;
            try
            {
                if (!this.CheckIfIndexExists(productDatabaseAccess, "ArticleNodeID", "LS_AttributeValues"))
                {
                    // The index is named after its column, and CheckIfIndexExists looks it up by
                    // that name.
                    string sqlStatement = "CREATE INDEX ArticleNodeID ON LS_AttributeValues (ArticleNodeID);";
                    indexError = 0 < productDatabaseAccess.ExecuteDBNonQuery(sqlStatement);
                }
                else
                {
                    indexError = true;
                }
            }
            catch (Exception)
            {
                /* Intentionally left blank */
            }

            return indexError;
        }

        /// <summary>
        /// Checks if an index exists for the specified Table and column
        /// </summary>
        /// <param name="productDatabaseAccess">A DBA instance that can access the database</param>
        /// <param name="indexName">The name of the index</param>
        /// <param name="tableName">The name of the table</param>
        /// <returns>Returns <c>true</c> if the index exists else <c>false</c> is returned</returns>
        private bool CheckIfIndexExists(DBA productDatabaseAccess, string indexName, string tableName)
        {
            // The OleDb Indexes restrictions are catalog, schema, index name, type and table name,
            // so the index name goes at position 2 and the table name at position 4.
            var restrictions = new string[5];
            restrictions[2] = indexName;
            restrictions[4] = tableName;
            var schemaTables = ((DbConnection)productDatabaseAccess.OleDbConnection).GetSchema("Indexes", restrictions);

            // The schema returns one row per indexed column, so any row at all means the index
            // exists.
            return schemaTables.Rows.Count > 0;
        }
    }
}
