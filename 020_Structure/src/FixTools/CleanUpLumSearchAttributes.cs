/*
 * Moves old LS_AttributeValues search attributes of a product database into node links and
 * Information records, all over one DBA connection. MapOldLumSearchValues finds articles with
 * shape attributes (1099–1105) or adjustability attributes (849–854). Unless IsDcSet finds an
 * existing linked node of the matching subtype, it hands them to MapShapesToDc or
 * MapAdjustabilityToDc, which turn an attribute ID into an index for dba.CreateLink. The two Move
 * methods then read attribute rows grouped by LS_Attribute.ReplicationId, write text into a new
 * Information row linked to the article through InformationLink, and remove the source rows
 * through DeleteLumSearchAttributes. Every helper works on the DBA instance opened in FixIssue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.FixTools;

internal sealed class CleanUpLumSearchAttributes : IIssueFixer
{
    /// <summary>
    /// Runs the three steps in sequence on one open connection. There is no try/catch here, so an
    /// exception in any step skips the later steps and CloseDBConnection, leaves the using block,
    /// which disposes the DBA, and reaches the caller.
    /// </summary>
    public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
    {
        using (var productDatabaseAccess = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
        {
            productDatabaseAccess.OpenDBConnection();
            MapOldLumSearchValues(productDatabaseAccess);
            MovePowerSupplyAttributesToInfoTable(productDatabaseAccess);
            MoveElectricCurrentAttributesToInfoTable(productDatabaseAccess);
            productDatabaseAccess.CloseDBConnection();
        }
    }

    public bool UpdateRequired(DatabaseVersionInformation versionInformation)
    {
        return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.8.3.1");
    }

    /// <summary>
    /// Works in two independent passes, shapes first and then adjustabilities. Each pass collects
    /// distinct article node IDs, so an article with several matching rows is handled once. The
    /// per-article mappers then read that article's rows again themselves.
    /// </summary>
    private void MapOldLumSearchValues(DBA dba)
    {
        string queryForAllShapes = "SELECT DISTINCT LS_AttributeValues.ArticleNodeId " +
                                   "FROM LS_AttributeValues " +
                                   "WHERE LS_AttributeValues.AttributeID IN (1099,1100,1101,1102,1103,1104,1105)";

        // The shape query takes no parameters because the attribute IDs are written into the SQL
        // text, so this list must match the one in MapShapesToDc.
        using (DataTable allShapesCurrentlyInUseDataTable = dba.ExecuteDBQuery(queryForAllShapes, null, false))
        {
            foreach (DataRow article in allShapesCurrentlyInUseDataTable.Rows)
            {
                int articleNodeId = Convert.ToInt32(article["ArticleNodeId"]);
                // Articles that already have a NodeLink to a type-20 node of subtype Lift are left
                // as they are, so no second shape link is attempted for them.
                bool dcLiftAlreadyExists = IsDcSet(dba, articleNodeId, NodeSubTypes.Lift);
                if (!dcLiftAlreadyExists)
                {
                    MapShapesToDc(dba, articleNodeId);
                }
            }
        }

        string queryForAllAdjustabilities = "SELECT DISTINCT LS_AttributeValues.ArticleNodeId " +
                                            "FROM LS_AttributeValues " +
                                            "WHERE LS_AttributeValues.AttributeID IN (849,850,851,852,853,854)";

        // Same pattern as the shape pass; the ID list here must match the one in
        // MapAdjustabilityToDc.
        using (DataTable allAdjustabilitiesCurrentlyInUseDataTable = dba.ExecuteDBQuery(queryForAllAdjustabilities, null, false))
        {
            foreach (DataRow article in allAdjustabilitiesCurrentlyInUseDataTable.Rows)
            {
                int articleNodeId = Convert.ToInt32(article["ArticleNodeId"]);
                // Checked against subtype Adjustability, so an existing link of that subtype skips
                // the whole article, even if it has several adjustability rows.
                bool dcMountingAlreadyExists = IsDcSet(dba, articleNodeId, NodeSubTypes.Adjustability);
                if (!dcMountingAlreadyExists)
                {
                    MapAdjustabilityToDc(dba, articleNodeId);
                }
            }
        }
    }

    /// <summary>
    /// For each of the three replication IDs, loads every attribute value row whose attribute
    /// carries that ReplicationId. Rows with SingleValue 1 get an Information record of type 59
    /// holding a text chosen from the ID. Every selected row, whatever its value, is then deleted,
    /// so after this method no value rows remain for attributes with these IDs.
    /// </summary>
    private void MovePowerSupplyAttributesToInfoTable(DBA productDatabaseAccess)
    {
        List<string> availableReplicationIds = new()
        {
            "93bb104944544ba9a3c6fa5005ed1ad0", // central
            "48a7143df8f341d59039b04b2ed10fc8", // tn1
            "63119281b7344ddca6cbd8506ba37442", // tn3
        };

        foreach (var id in availableReplicationIds)
        {
            string queryForSearchAttributes = "SELECT LS_Attribute.ReplicationId, LS_Attribute.AttributeID, LS_AttributeValues.ArticleNodeId, LS_AttributeValues.SingleValue " +
                                              "FROM LS_Attribute INNER JOIN LS_AttributeValues ON LS_Attribute.AttributeID = LS_AttributeValues.AttributeID " +
                                              "WHERE LS_Attribute.ReplicationId = [ReplicationId:]";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            queryParameter.Add(new OleDatabaseCommandParameter("[ReplicationId:]", OleDbType.VarChar, id));

            // The join returns one row per article and attribute value, so one article can appear
            // several times, once per matching attribute.
            using (DataTable lumSearchTable = productDatabaseAccess.ExecuteDBQuery(queryForSearchAttributes, queryParameter, false))
            {
                foreach (DataRow accessory in lumSearchTable.Rows)
                {
                    var articleNodeId = Convert.ToInt32(accessory["ArticleNodeId"]);
                    // Only a stored value equal to 1 counts as set. A 0 or any other number skips
                    // the insert but still reaches the delete at the end of the loop body.
                    var lumSearchValue = Convert.ToInt32(accessory["SingleValue"]);
                    var lumSearchAttributeID = Convert.ToInt32(accessory["AttributeID"]);

                    if (lumSearchValue == 1)
                    {
                        string powerSupplyType = string.Empty;
                        // id always comes from the list above, so exactly one case matches and
                        // powerSupplyType is never left empty; for example, the first ID yields
                        // "Central".
                        switch (id)
                        {
                            case "93bb104944544ba9a3c6fa5005ed1ad0":
                                powerSupplyType = "Central";
                                break;
                            case "48a7143df8f341d59039b04b2ed10fc8":
                                powerSupplyType = "Single;1h";
                                break;
                            case "63119281b7344ddca6cbd8506ba37442":
                                powerSupplyType = "Single;3h";
                                break;
                        }

                        // insert power supply type into info table
                        const int informationTypeId = 59;
                        // The ID is fetched before the insert because the same number goes into
                        // both the Information row and the InformationLink row that follows.
                        int informationId = productDatabaseAccess.GetNextFreeID("Information", false);

                        // The INSERT has no column list, so the six values are taken in the
                        // table's column order: the new ID, 1, 0, the type, the text and 0.
                        string queryInsertIntoInformation = "INSERT INTO Information VALUES ([ID:], 1, 0, [InformationTypeId:], [Content:], 0)";
                        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterInformation = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        queryParameterInformation.Add(new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, informationId));
                        queryParameterInformation.Add(new OleDatabaseCommandParameter("[InformationTypeId:]", OleDbType.Integer, informationTypeId));
                        queryParameterInformation.Add(new OleDatabaseCommandParameter("[Content:]", OleDbType.VarChar, powerSupplyType));
                        productDatabaseAccess.ExecuteDBNonQuery(queryInsertIntoInformation, queryParameterInformation, false);

                        // link the info table entry to the correct unity
                        string insertIntoArticleNodeInformation = "INSERT INTO InformationLink VALUES ([ParentID:], [ChildID:], 0)";
                        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterArticleNode = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        queryParameterArticleNode.Add(new OleDatabaseCommandParameter("[ParentID:]", OleDbType.Integer, articleNodeId));
                        queryParameterArticleNode.Add(new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, informationId));
                        // The link makes the article node the parent and the new Information row
                        // the child, using the ID inserted just above.
                        productDatabaseAccess.ExecuteDBNonQuery(insertIntoArticleNodeInformation, queryParameterArticleNode, false);
                    }

                    // Deletes by article and attribute only, so every row of that pair is removed
                    // at once, including duplicates; a later row of the same pair then deletes
                    // nothing.
                    DeleteLumSearchAttributes(productDatabaseAccess, articleNodeId, lumSearchAttributeID);
                }
            }
        }
    }

    /// <summary>
    /// Runs in three phases. For each of the two replication IDs, a flag row with SingleValue 1
    /// triggers a lookup of the voltages stored under a separate values attribute for the same
    /// article. These become one type-60 Information text with the prefix "AC" or "DC", and the
    /// voltage rows are removed. Every flag row is deleted afterwards. A final pass does the same
    /// for any article holding attribute 1286 at that point, using "--" as the prefix.
    /// </summary>
    private void MoveElectricCurrentAttributesToInfoTable(DBA productDatabaseAccess)
    {
        List<string> availableReplicationIds = new()
        {
            "f50a97bfcb194781a21b682e292d6ee0", // AC
            "7078e301e24645488e8e28d04956b950", // DC
        };

        foreach (var id in availableReplicationIds)
        {
            string queryForSearchAttributes = "SELECT LS_Attribute.ReplicationId, LS_Attribute.AttributeID, LS_AttributeValues.ArticleNodeId, LS_AttributeValues.SingleValue " +
                                              "FROM LS_Attribute INNER JOIN LS_AttributeValues ON LS_Attribute.AttributeID = LS_AttributeValues.AttributeID " +
                                              "WHERE LS_Attribute.ReplicationId = [ReplicationId:]";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            queryParameter.Add(new OleDatabaseCommandParameter("[ReplicationId:]", OleDbType.VarChar, id));

            // Same selection as in the power supply method, but keyed by the two current-type
            // replication IDs.
            using (DataTable lumSearchTable = productDatabaseAccess.ExecuteDBQuery(queryForSearchAttributes, queryParameter, false))
            {
                foreach (DataRow accessory in lumSearchTable.Rows)
                {
                    var articleNodeId = Convert.ToInt32(accessory["ArticleNodeId"]);
                    var lumSearchValue = Convert.ToInt32(accessory["SingleValue"]);
                    var lumSearchAttributeID = Convert.ToInt32(accessory["AttributeID"]);

                    if (lumSearchValue == 1) // it is set to true
                    {
                        string valuesReplicationID = "6eb6c2b34e7142909cf6a487cea8f87d";

                        // Second lookup, limited to this one article: all its rows under the
                        // values attribute, which feed the voltage text.
                        string queryForVoltageInfo = "SELECT LS_Attribute.ReplicationId, LS_Attribute.AttributeID, LS_AttributeValues.ArticleNodeId, LS_AttributeValues.SingleValue " +
                                                     "FROM LS_Attribute INNER JOIN LS_AttributeValues ON LS_Attribute.AttributeID = LS_AttributeValues.AttributeID " +
                                                     "WHERE LS_Attribute.ReplicationId = [ReplicationId:] AND LS_AttributeValues.ArticleNodeId = [ArticleNodeId:]";

                        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryValueParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        queryValueParameter.Add(new OleDatabaseCommandParameter("[ReplicationId:]", OleDbType.VarChar, valuesReplicationID));
                        queryValueParameter.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));

                        // Everything from here to the deletes runs once per set flag row, so an
                        // article flagged under both IDs gets two Information rows, one per
                        // prefix.
                        using (DataTable lumSearchVoltages = productDatabaseAccess.ExecuteDBQuery(queryForVoltageInfo, queryValueParameter, false))
                        {
                            string electricCurrent = string.Empty;
                            // As with the power supply mapping, id always comes from the two-entry
                            // list, so the prefix is always "AC" or "DC".
                            switch (id)
                            {
                                case "f50a97bfcb194781a21b682e292d6ee0":
                                    electricCurrent = "AC";
                                    break;
                                case "7078e301e24645488e8e28d04956b950":
                                    electricCurrent = "DC";
                                    break;
                            }

                            string voltageContent = string.Empty;
                            foreach (DataRow voltage in lumSearchVoltages.Rows)
                            {
                                // Builds one prefixed entry per voltage row; for example, prefix
                                // "AC" with values 230 and 110 gives "AC230;AC110;", and TrimEnd
                                // then drops the trailing separator to leave "AC230;AC110".
                                voltageContent += electricCurrent + voltage["SingleValue"]?.ToString() + ";";
                            }

                            voltageContent = voltageContent.TrimEnd(';');

                            // With no voltage rows the text is empty, so the bare prefix, such as
                            // "DC", is stored instead; an Information row is written either way.
                            if (string.IsNullOrWhiteSpace(voltageContent))
                            {
                                voltageContent = electricCurrent;
                            }

                            // insert voltage type into info table
                            const int informationTypeId = 60;
                            // Taken fresh for each insert, so each flag row gets its own
                            // Information ID.
                            int informationId = productDatabaseAccess.GetNextFreeID("Information", false);

                            string queryInsertIntoInformation = "INSERT INTO Information VALUES ([ID:], 1, 0, [InformationTypeId:], [Content:], 0)";
                            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterInformation = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                            queryParameterInformation.Add(new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, informationId));
                            queryParameterInformation.Add(new OleDatabaseCommandParameter("[InformationTypeId:]", OleDbType.Integer, informationTypeId));
                            queryParameterInformation.Add(new OleDatabaseCommandParameter("[Content:]", OleDbType.VarChar, voltageContent));
                            productDatabaseAccess.ExecuteDBNonQuery(queryInsertIntoInformation, queryParameterInformation, false);

                            // link the info table entry to the correct unity
                            string insertIntoArticleNodeInformation = "INSERT INTO InformationLink VALUES ([ParentID:], [ChildID:], 0)";
                            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterArticleNode = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                            queryParameterArticleNode.Add(new OleDatabaseCommandParameter("[ParentID:]", OleDbType.Integer, articleNodeId));
                            queryParameterArticleNode.Add(new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, informationId));
                            productDatabaseAccess.ExecuteDBNonQuery(insertIntoArticleNodeInformation, queryParameterArticleNode, false);

                            // The voltage rows are deleted by the AttributeID of the first row.
                            // The delete removes every row of that attribute for the article; rows
                            // under any other attribute ID are left in place.
                            if (lumSearchVoltages.Rows.Count > 0)
                            {
                                var attirubteId = Convert.ToInt32(lumSearchVoltages.Rows[0]["AttributeID"]);
                                DeleteLumSearchAttributes(productDatabaseAccess, articleNodeId, attirubteId);
                            }
                        }
                    }

                    // Deletes the AC/DC flag row itself, whether it was set or not.
                    DeleteLumSearchAttributes(productDatabaseAccess, articleNodeId, lumSearchAttributeID);
                }
            }
        }

        const int AvailableVoltagesId = 1286; // is the same for normal and internal
        // Final pass over distinct articles that still have attribute 1286. It does not depend on
        // the AC/DC flags handled above.
        string queryForIvs = "SELECT DISTINCT LS_AttributeValues.ArticleNodeId " +
                             "FROM LS_AttributeValues " +
                             "WHERE LS_AttributeValues.AttributeID = [ValuesAttributeId:]";

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterIV = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
        queryParameterIV.Add(new OleDatabaseCommandParameter("[ValuesAttributeId:]", OleDbType.VarChar, AvailableVoltagesId));
        using (DataTable lumSearchTable = productDatabaseAccess.ExecuteDBQuery(queryForIvs, queryParameterIV, false))
        {
            foreach (DataRow accessory in lumSearchTable.Rows)
            {
                var articleNodeId = Convert.ToInt32(accessory["ArticleNodeId"]);
                string queryForVoltageInfo = "SELECT LS_AttributeValues.SingleValue, LS_AttributeValues.AttributeID " +
                                             "FROM LS_AttributeValues " +
                                             "WHERE LS_AttributeValues.AttributeID = [ValuesAttributeId:] AND LS_AttributeValues.ArticleNodeId = [ArticleNodeId:]";

                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryValueParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                queryValueParameter.Add(new OleDatabaseCommandParameter("[ValuesAttributeId:]", OleDbType.VarChar, AvailableVoltagesId));
                queryValueParameter.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.VarChar, articleNodeId));

                // The per-article lookup reads only attribute 1286, so every returned row carries
                // the same AttributeID.
                using (DataTable lumSearchVoltages = productDatabaseAccess.ExecuteDBQuery(queryForVoltageInfo, queryValueParameter, false))
                {
                    // The prefix "--" is used for every entry here; for example, values 12 and 24
                    // become "--12;--24", and an empty result would leave just "--".
                    string electricCurrent = "--";
                    string voltageContent = string.Empty;
                    foreach (DataRow voltage in lumSearchVoltages.Rows)
                    {
                        voltageContent += electricCurrent + voltage["SingleValue"]?.ToString() + ";";
                    }

                    voltageContent = voltageContent.TrimEnd(';');

                    if (string.IsNullOrWhiteSpace(voltageContent))
                    {
                        voltageContent = electricCurrent;
                    }

                    // insert voltage type into info table
                    const int informationTypeId = 60;
                    // As in the loops above, each article in this pass gets a new type-60
                    // Information row and its own link.
                    int informationId = productDatabaseAccess.GetNextFreeID("Information", false);

                    string queryInsertIntoInformation = "INSERT INTO Information VALUES ([ID:], 1, 0, [InformationTypeId:], [Content:], 0)";
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterInformation = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    queryParameterInformation.Add(new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, informationId));
                    queryParameterInformation.Add(new OleDatabaseCommandParameter("[InformationTypeId:]", OleDbType.Integer, informationTypeId));
                    queryParameterInformation.Add(new OleDatabaseCommandParameter("[Content:]", OleDbType.VarChar, voltageContent));
                    productDatabaseAccess.ExecuteDBNonQuery(queryInsertIntoInformation, queryParameterInformation, false);

                    // link the info table entry to the correct unity
                    string insertIntoArticleNodeInformation = "INSERT INTO InformationLink VALUES ([ParentID:], [ChildID:], 0)";
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterArticleNode = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    queryParameterArticleNode.Add(new OleDatabaseCommandParameter("[ParentID:]", OleDbType.Integer, articleNodeId));
                    queryParameterArticleNode.Add(new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, informationId));
                    productDatabaseAccess.ExecuteDBNonQuery(insertIntoArticleNodeInformation, queryParameterArticleNode, false);

                    if (lumSearchVoltages.Rows.Count > 0)
                    {
                        // Because the query selected only attribute 1286, deleting by the first
                        // row's AttributeID clears all of this article's rows for it.
                        var attirubteId = Convert.ToInt32(lumSearchVoltages.Rows[0]["AttributeID"]);
                        DeleteLumSearchAttributes(productDatabaseAccess, articleNodeId, attirubteId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the article node is the parent in NodeLink of at least one Node whose
    /// NodeTypeID is 20 and whose NodeSubTypeID equals the given enum value, which is passed as an
    /// Integer parameter. One match and many matches give the same result.
    /// </summary>
    private bool IsDcSet(DBA dba, int articleNodeId, NodeSubTypes nodeSubTypeOfDc)
    {
        int nodeTypeOfAllShapesAndAdjustabilities = 20; //Only important for shapes and adjustabilities
        string isDcAlreadySetQuery = "SELECT * FROM NodeLink " +
                                     "WHERE ChildID IN " +
                                     "(SELECT ID FROM Node WHERE NodeTypeID = [NodeType:] AND NodeSubTypeID = [NodeSubType:]) " +
                                     "AND ParentID = [ArticleNodeId:]";

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> nodeTypeDcParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
        nodeTypeDcParameter.Add(new OleDatabaseCommandParameter("[NodeType:]", OleDbType.Integer, nodeTypeOfAllShapesAndAdjustabilities));
        nodeTypeDcParameter.Add(new OleDatabaseCommandParameter("[NodeSubType:]", OleDbType.Integer, nodeSubTypeOfDc));
        nodeTypeDcParameter.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));

        using (DataTable dt = dba.ExecuteDBQuery(isDcAlreadySetQuery, nodeTypeDcParameter, false))
        {
            if (dt.Rows.Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the article's shape rows and creates one link through dba.CreateLink, with a fixed
    /// index chosen from one row's AttributeID. The caller only passes articles found with the same
    /// ID filter, and nothing is deleted in between, so dt.Rows[rowIndex] always has a row to read.
    /// </summary>
    private void MapShapesToDc(DBA dba, int articleNodeId)
    {
        string getCurrentShapeQuery = "SELECT * FROM LS_AttributeValues " +
                                      "WHERE LS_AttributeValues.ArticleNodeId = [ArticleNodeId:] " +
                                      "AND LS_AttributeValues.AttributeID IN (1099,1100,1101,1102,1103,1104,1105)";

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterShape = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
        queryParameterShape.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));
        using (DataTable dt = dba.ExecuteDBQuery(getCurrentShapeQuery, queryParameterShape, false))
        {
            int shapeColumnIndex = 0;
            int rowIndex = 0;

            // if it is datamined (isDataMined = 1) the second entry is the significant one!
            if (dt.Rows.Count > 1 && Convert.ToInt16(dt.Rows[0]["IsDataMined"]) == 1)
            {
                // The query has no ORDER BY, so "first" and "second" follow the order the database
                // returns. For example, rows [1101 with IsDataMined 1, then 1100] select 1100 and
                // index 52. A single row is used as it is, whatever its IsDataMined value.
                rowIndex = 1;
            }

            // Only the chosen row counts; any other shape rows of the article are ignored. 1099
            // and 1105 keep the index at 0, so no link is made for them.
            switch (Convert.ToInt32(dt.Rows[rowIndex]["AttributeID"]))
            {
                case 1100: // round
                    shapeColumnIndex = 52;
                    break;
                case 1101: // square
                    shapeColumnIndex = 50;
                    break;
                case 1102: // rectangular (our naming)
                    shapeColumnIndex = 54;
                    break;
                case 1103: // oval
                    shapeColumnIndex = 53;
                    break;
                case 1104: // hexagon
                    shapeColumnIndex = 51;
                    break;
                case 1099: // customized
                    break;
                case 1105: // no
                    break;
            }

            if (shapeColumnIndex != 0)
            {
                // Any exception from CreateLink is discarded, so one failing article neither stops
                // the loop in MapOldLumSearchValues nor aborts FixIssue.
                try
                {
                    dba.CreateLink(articleNodeId, TableNames.Node, shapeColumnIndex, TableNames.Node, 0);
                }
                catch (Exception)
                {
                    // FD-33376: The link in line 1105  - shape: free form - was already set
                    //           Therefore data has causes errors
                    //           It was decided to save the point cloud and to skip this error.
                }
            }
        }
    }

    /// <summary>
    /// Unlike shapes, every adjustability row of the article is mapped. For example, an article
    /// with 849 and 851 gets two CreateLink calls, with 32 and then 31, in row order.
    /// </summary>
    private void MapAdjustabilityToDc(DBA dba, int articleNodeId)
    {
        string getCurrentAdjustabilityQuery = "SELECT * FROM LS_AttributeValues " +
                                              "WHERE LS_AttributeValues.ArticleNodeId = [ArticleNodeId:] " +
                                              "AND LS_AttributeValues.AttributeID IN (849,850,851,852,853,854)";

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameterAdjustability = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
        queryParameterAdjustability.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));
        using (DataTable dt = dba.ExecuteDBQuery(getCurrentAdjustabilityQuery, queryParameterAdjustability, false))
        {
            var tableRows = dt.Rows.Count;
            for (int rowIndex = 0; rowIndex < tableRows; rowIndex++)
            {
                int adjustabilityColumnIndex = 0;
                switch (Convert.ToInt32(dt.Rows[rowIndex]["AttributeID"]))
                {
                    case 849: // fix
                        adjustabilityColumnIndex = 32;
                        break;
                    case 850: // movable
                        adjustabilityColumnIndex = 27;
                        break;
                    case 851: // freely_adjustable
                        adjustabilityColumnIndex = 31;
                        break;
                    case 852: // fixed_direction
                        adjustabilityColumnIndex = 33;
                        break;
                    case 853: // steplessly_adjustable (FD calls it manual, but we take this enum)
                        adjustabilityColumnIndex = 28;
                        break;
                    case 854: // remote_controlled_adjustable
                        adjustabilityColumnIndex = 29;
                        break;
                }

                if (adjustabilityColumnIndex != 0)
                {
                    // A failing link is skipped, as for shapes, and the loop moves on to the next
                    // row.
                    try
                    {
                        dba.CreateLink(articleNodeId, TableNames.Node, adjustabilityColumnIndex, TableNames.Node, 0);
                    }
                    catch (Exception)
                    {
                        // FD-33493: The link in line 854 - adjustment_type: remote_controlled_adjustable - was already set
                        //           Therefore data creates errors
                        //           It was decided to save the artilce and to skip this error.
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes all LS_AttributeValues rows for this article and attribute pair; when none are left,
    /// the DELETE simply affects zero rows.
    /// </summary>
    private void DeleteLumSearchAttributes(DBA productDatabaseAccess, int articleNodeId, int attributeId)
    {
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
        parameters.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));
        parameters.Add(new OleDatabaseCommandParameter("[AttributeId:]", OleDbType.Integer, attributeId));
        productDatabaseAccess.ExecuteDBNonQuery("DELETE FROM LS_AttributeValues WHERE ArticleNodeID=[ArticleNodeId:] AND AttributeID=[AttributeId:]", parameters, false);
    }
}
