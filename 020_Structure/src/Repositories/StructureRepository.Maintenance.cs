/*
 * Maintenance routines for the structure database that read and repair information tables, check
 * nodes, remove orphaned rows, seed lookup tables from enums and compact the database file with an
 * external tool. Most methods run their SQL through ExecuteDBQuery or ExecuteDBNonQuery, and a
 * bool flag tells them whether to join the open transaction. CleanUpUnusedInfos pairs each orphan
 * check with its delete method through the List<int> the check puts in CheckInfo.AdditionalInfo.
 * CheckAndCorrectUpdateGUIDs uses CreateUpdateGuid and SaveInformation so that each node gets its
 * own UpdateGUID row. RepairAndCompactDatabase takes a named mutex, runs the console tool and then
 * moves the tool's backup file over the database path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

using Dial.Data.OleDatabases;

using StructureEnums;

using StructureRepositories.Extensions;

namespace Structure.Repositories
{
    /// <summary>
    /// Implements the Structure DB repository
    /// </summary>
    internal partial class StructureRepository : StructureRepositories.DataRepository
    {
        /// <summary>
        /// Gets all Language dependent information from a node
        /// </summary>
        /// <param name="nodeID"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<LanguageDependentInformationInstance> GetAllLDI(int nodeID, bool transaction)
        {
            // Collects this node's entries first and then those of the whole subtree, so the list
            // can hold the same ID more than once until the pass at the end removes the
            // duplicates.
            var ldis = new List<LanguageDependentInformationInstance>();
            // The node's own entries come first; each is copied below into an instance that also
            // carries node type data.
            var ldiForNode = GetLanguageDependentInformationList(nodeID, 0, transaction);
            // Type and subtype are read once per node and stamped on every entry of this node
            // only, so entries added by the recursive calls keep the types of the subnode they
            // came from.
            var nodeTypeID = GetNodeTypeId(nodeID, transaction);
            var nodeSubTypeID = GetNodeSubTypeId(nodeID, transaction);

            foreach (var ldi in ldiForNode)
            {
                LanguageDependentInformationInstance newLDI = new();
                // FillFromObject copies the loaded values into the instance type before the
                // node-specific fields are set.
                newLDI.FillFromObject(ldi);
                newLDI.NodeType = nodeTypeID;
                newLDI.NodeSubType = nodeSubTypeID;
                ldis.Add(newLDI);
            }

            // Depth-first recursion: each subnode call returns a list that is already deduplicated
            // and appended after this node's own entries.
            var subNodes = GetSubNodes(nodeID, transaction);
            foreach (var subNode in subNodes)
            {
                ldis.AddRange(GetAllLDI(subNode.Id, transaction));
            }


            // Walks backwards and keeps the last occurrence of each ID, so an entry found on both
            // a node and a subnode keeps the subnode's copy and its NodeType. For IDs [5, 7, 5]:
            // i=2 keeps 5, i=1 keeps 7 and i=0 removes the first 5, giving [7, 5]. Removing while
            // counting down does not shift indexes that are still to be visited.
            var seenLDIIDs = new List<int>();
            for (var i = ldis.Count - 1; i >= 0; i--)
            {
                if (seenLDIIDs.Contains(ldis[i].ID))
                {
                    ldis.RemoveAt(i);
                }
                else
                {
                    seenLDIIDs.Add(ldis[i].ID);
                }
            }
            return ldis;
        }

        /// <summary>
        /// Gets all language dependent infos in the database
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<LanguageDependentInformation> GetAllLDI(bool transaction)
        {
            // Keyed by ID, because the table stores one row per language and those rows have to be
            // merged into a single object per ID.
            Dictionary<int, LanguageDependentInformation> ldict = [];
            // These four information types are left out of the result; their numbers are formatted
            // with the invariant culture so the SQL list holds plain integers.
            var infoTypes = new List<string>()
            {
                ((int)InfoTypes.Catalog_Designation).ToString(CultureInfo.InvariantCulture),
                ((int)InfoTypes.ProductLabel).ToString(CultureInfo.InvariantCulture),
                ((int)InfoTypes.ProductName).ToString(CultureInfo.InvariantCulture),
                ((int)InfoTypes.Manufacturer).ToString(CultureInfo.InvariantCulture)
            };
            // Joins the numbers with commas into a list such as "a,b,c,d". Aggregate needs at
            // least one element, which the fixed list above always has.
            var infoTypeList = infoTypes.Aggregate((cur, nxt) => cur + "," + nxt);
            // The list is concatenated into the SQL text rather than bound as a parameter, which
            // works only because every element is a formatted integer.
            var query = "SELECT * FROM LanguageDependentInfo WHERE " + $" LanguageDependentInfoTypeID NOT in ({infoTypeList})";
            using var dt = ExecuteDBQuery(query, null, transaction);
            var rows = dt.Rows.Cast<DataRow>();
            foreach (var row in rows)
            {
                // Direct casts need non-null integer columns; Content is also cast directly, so
                // only TypeName is allowed to be DBNull here.
                var id = (int)row["ID"];
                var langId = (int)row["LanguageID"];
                var dialDefined = (int)row["DialDefined"];
                var infoTypeId = (int)row["LanguageDependentInfoTypeID"];
                var content = (string)row["Content"];
                var typeName = row["TypeName"] is DBNull ? null : (string)row["TypeName"];

                // The first row seen for an ID creates the object with LangID fixed at 0; later
                // rows for that ID only add content, so their DialDefined, type and TypeName
                // values are ignored.
                if (!ldict.ContainsKey(id))
                {
                    ldict[id] = new LanguageDependentInformation
                    {
                        DialDefined = dialDefined,
                        ID = id,
                        InformationTypeID = infoTypeId,
                        LangID = 0,
                        TypeName = typeName
                    };
                }
                // Language 0 holds the base text and every other language goes into Translations
                // under its language ID. Rows (12, lang 0, "A") and (12, lang 3, "B") give one
                // object with Content "A" and Translations[3] = "B".
                if (langId == 0)
                {
                    ldict[id].Content = content;
                }
                else
                {
                    ldict[id].Translations[langId] = content;
                }

            }

            // The spread copies the merged objects into a new list in the dictionary's enumeration
            // order.
            return [.. ldict.Values];
        }


        /// <summary>
        /// Checks and corrects updated Guids in information table for single node entry
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int CheckAndCorrectUpdateGUIDs(bool transaction)
        {
            // Any exception, including the one thrown when saving a new GUID fails, turns the
            // result into -1. Changes made before the failure are not undone here.
            try
            {
                var counter = 0;
                // For every DialDefined information row of the UpdateGUID type, counts the links
                // that use it as a child. The LEFT JOIN keeps rows with no link, and their count
                // is 0.
                var query = @"SELECT Information.ID, Count(InformationLink.ParentID) AS ItemCount
                FROM Information LEFT JOIN InformationLink ON Information.ID = InformationLink.ChildID
                GROUP BY Information.ID, Information.DialDefined, Information.InformationTypeID
                HAVING (((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoTypeID:]));";
                // Binds the UpdateGUID type number to the [InfoTypeID:] placeholder in the query.
                var commandParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("InfoTypeID", OleDbType.Integer, (int)InfoTypes.UpdateGUID)
                };
                using var dt = ExecuteDBQuery(query, commandParams, transaction);
                var guidIds = new List<int>();
                var rows = dt.Rows.Cast<DataRow>();
                foreach (var row in rows)
                {
                    var id = Convert.ToInt32(row["ID"]);
                    var itemCount = Convert.ToInt32(row["ItemCount"]);
                    // Only GUID rows shared by more than one link are repaired; a count of 0 or 1
                    // is left alone.
                    if (itemCount > 1)
                    {
                        guidIds.Add(id);
                    }
                }

                foreach (var guidId in guidIds)
                {
                    // For each shared GUID, finds every node whose InformationLink points to it.
                    query = @"SELECT Node.ID
                    FROM Information INNER JOIN (Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) ON Information.ID = InformationLink.ChildID
                    WHERE (((Information.ID)=[ID:]));";

                    commandParams =
                    [
                        new("ID", OleDbType.Integer, guidId)
                    ];
                    using var dtNodes = ExecuteDBQuery(query, commandParams, transaction);
                    var nodeIds = new List<int>();
                    var drNodes = dtNodes.Rows.Cast<DataRow>();
                    foreach (var row in drNodes)
                    {
                        var id = Convert.ToInt32(row["ID"]);
                        nodeIds.Add(id);
                    }
                    // Adds the number of relinked nodes. A GUID shared by 3 nodes adds 3, and all
                    // 3 get new GUIDs, including the first, so the old row ends up with no links.
                    counter += nodeIds.Count;
                    CorrectUpdatedGuidsForNodes(nodeIds, guidId, transaction);
                }
                return counter;
            }
            catch
            {
                return -1;
            }
        }


        /// <summary>
        /// For each node, creates and saves a fresh UpdateGUID row, then moves only that node's
        /// link from the old GUID to the new one. A null list does nothing, and a failed save
        /// throws, which stops the loop with the remaining nodes still on the old GUID.
        /// </summary>
        private void CorrectUpdatedGuidsForNodes(IEnumerable<int> nodeIds, int oldGuidId, bool useTransaction)
        {
            if (nodeIds is null)
            {
                return;
            }
            foreach (var nodeId in nodeIds)
            {
                var newGuid = CreateUpdateGuid(useTransaction);
                if (!SaveInformation(newGuid, useTransaction))
                {
                    throw new Exception("Failed to save new UpdateGUID.");
                }
                var commandParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("NewChildID", OleDbType.Integer, newGuid.ID),
                    new("ParentID", OleDbType.Integer, nodeId),
                    new("ChildID", OleDbType.Integer, oldGuidId)
                };
                // Matching on both the parent and the old child limits the update to this node's
                // link to the old GUID.
                _ = ExecuteDBNonQuery(@"UPDATE InformationLink SET ChildID=[NewChildID:] WHERE ParentID=[ParentID:] AND ChildID=[ChildID:]", commandParams, useTransaction);
            }
        }

        /// <summary>
        /// Creates a new information instance with a non existing, newly generated guid.
        /// </summary>
        /// <param name="useTransaction">if true the query will be handled as part of an open transaction</param>
        /// <returns>returns the new information instance</returns>
        public Information CreateUpdateGuid(bool useTransaction)
        {
            // The ID comes from GetNextFreeId for the Information table, and the content is a
            // fresh GUID in its default hyphenated form. Convert.ToInt32(true) gives 1. The row is
            // not stored here; callers must pass it to SaveInformation.
            Information info = new()
            {
                ID = GetNextFreeId(TableNames.Information.ToString(), useTransaction),
                DialDefined = Convert.ToInt32(true),
                InformationTypeID = (int)InfoTypes.UpdateGUID,
                Content = Guid.NewGuid().ToString()
            };
            return info;
        }

        /// <summary>
        /// Checks whether a node with the given id exists in the DB and optionally checks whether it is of the given nodeType and nodeSubType
        /// </summary>
        /// <param name="nodeID">id to check!</param>
        /// <param name="nodeType">nodeType to check, -1 skips the check</param>
        /// <param name="nodeSubType">nodeSubType to check, -1 skips the check</param>
        /// <param name="checkDeleted">if true the node will be considered as non existing if it's markes as deleted</param>
        /// <param name="transaction">if true the query will be handled as part of an open transaction</param>
        /// <returns>NodeResult.Success if 1 row is found and the content match the given nodeType and nodeSubType, NodeResult.NodeNotFound if no row is found, NodeResult.NodeIDNotUnique if more than 1 row is found, otherwise the combined mismatch, null and deleted flags</returns>
        public DBA.NodeResult AssertNodeInDB(int nodeID, int nodeType, int nodeSubType, bool checkDeleted, bool transaction)
        {
            // Looks the node up by ID only; type, subtype and deletion are then checked in code so
            // that each problem can set its own flag.
            var query = "SELECT ID, NodeTypeID, NodeSubTypeID FROM Node WHERE ID=[NodeID:]";
            var commandParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new("NodeID", OleDbType.Integer, nodeID)
            };
            using var dt = ExecuteDBQuery(query, commandParams, transaction);
            // Exactly one row gives a flag result; more than one row gives NodeIDNotUnique; no row
            // gives NodeNotFound.
            if (dt.Rows.Count == 1)
            {
                // Starts with no flags set, and every failing check ORs in its own flag, so
                // several problems can be reported together.
                DBA.NodeResult result = 0;
                // -2 stands for a NULL stored type, so it can never equal the Article type in the
                // deletion check below. -1 is the caller's value for skipping the check.
                var storedNodeType = -2;
                if (dt.Rows[0]["NodeTypeID"] != DBNull.Value)
                {
                    storedNodeType = Convert.ToInt32(dt.Rows[0]["NodeTypeID"]);
                    // A requested type of -1 skips only the comparison; a NULL stored type is
                    // flagged whether or not a type was requested.
                    if (nodeType != -1)
                    {
                        if (storedNodeType != nodeType)
                        {
                            result |= DBA.NodeResult.NodeTypeMismatch;
                        }
                    }
                }
                else
                {
                    result |= DBA.NodeResult.NodeTypeNull;
                }
                // The subtype uses the same rules as the type: NULL is always flagged and a
                // mismatch is flagged only when the request is not -1.
                if (dt.Rows[0]["NodeSubTypeID"] != DBNull.Value)
                {
                    var storedNodeSubType = Convert.ToInt32(dt.Rows[0]["NodeSubTypeID"]);
                    if (nodeSubType != -1)
                    {
                        if (storedNodeSubType != nodeSubType)
                        {
                            result |= DBA.NodeResult.NodeSubTypeMismatch;
                        }
                    }
                }
                else
                {
                    result |= DBA.NodeResult.NodeSubTypeNull;
                }
                // Deletion is checked only on request, so without checkDeleted a deleted node can
                // still return Success.
                if (checkDeleted)
                {
                    // Article status is read when either the requested or the stored type is
                    // Article, so asking for an Article checks the status table even if the stored
                    // type differs.
                    if (nodeType == (int)NodeTypes.Article || storedNodeType == (int)NodeTypes.Article)
                    {
                        // Load ArticleStatus for node
                        query = "SELECT ArticleID, ArticleStatusID FROM _ArticleStatus WHERE ArticleID=[ArticleNodeID:]";
                        commandParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                        {
                            new("ArticleNodeID", OleDbType.Integer, nodeID)
                        };
                        using var dta = ExecuteDBQuery(query, commandParams, transaction);
                        if (dta.Rows.Count == 0)
                        {
                            result |= DBA.NodeResult.ArticleStatusMissing;
                        }
                        else if (dta.Rows[0]["ArticleStatusID"] != DBNull.Value)
                        {
                            // Deleted is tested as a bit inside the status value, so a status that
                            // combines Deleted with other bits still counts as deleted.
                            if ((Convert.ToInt32(dta.Rows[0]["ArticleStatusID"]) & (int)ArticleStatusID.Deleted) == (int)ArticleStatusID.Deleted)
                            {
                                result |= DBA.NodeResult.NodeMarkedDeleted;
                            }
                        }
                        else
                        {
                            result |= DBA.NodeResult.ArticleStatusNull;
                        }
                    }

                    // This check applies to every node type; if the article status already set
                    // NodeMarkedDeleted, ORing it in again changes nothing.
                    if (IsNodeMarkedDeleted(nodeID, transaction))
                    {
                        result |= DBA.NodeResult.NodeMarkedDeleted;
                    }
                }
                // Success is returned only when no flag was set. A stored type of 3 with a
                // requested type of 4 and a NULL subtype returns NodeTypeMismatch |
                // NodeSubTypeNull.
                if ((int)result == 0)
                {
                    result = DBA.NodeResult.Success;
                }
                return result;
            }
            else if (dt.Rows.Count > 1)
            {
                return DBA.NodeResult.NodeIDNotUnique;
            }
            return DBA.NodeResult.NodeNotFound;
        }


        /// <summary>
        /// Cleanup Unsed entries in Table Information and LanguageDependentInformation after import!
        /// </summary>
        /// <param name="transaction"></param>
        public void CleanUpUnusedInfos(bool transaction)
        {
            // Runs four check and delete pairs in this order: Information, LanguageDependentInfo,
            // LampMF and GeometryHeightLightEmittingObject.
            var res = CheckInformationOrphans(transaction);
            // In transaction mode, the open transaction is ended and a new one begun after every
            // check and every delete, so each step's work is closed off before the next one
            // starts.
            if (transaction)
            {
                _dbi.EndTransaction();
                _dbi.BeginTransaction();
            }

            // The pattern match works only when the check stored a List<int>, which it does only
            // while the connection is open. An empty list is still passed to the delete method.
            if (res.AdditionalInfo is List<int> informationOrphanIds)
            {
                DeleteInformation(informationOrphanIds, transaction);
            }
            if (transaction)
            {
                _dbi.EndTransaction();
                _dbi.BeginTransaction();
            }
            var res1 = CheckLangDepInfoOrphans(transaction);
            if (transaction)
            {
                _dbi.EndTransaction();
                _dbi.BeginTransaction();
            }
            if (res1.AdditionalInfo is List<int> langDepInfoOrphanIds)
            {
                DeleteLangDepInformation(langDepInfoOrphanIds, transaction);
            }
            if (transaction)
            {
                _dbi.EndTransaction();
                _dbi.BeginTransaction();
            }
            // LampMF and geometry height orphans are deleted through the repositories resolved
            // from the Locator, but the same transaction flag is passed on.
            var res2 = CheckLampMFOrphans(transaction);
            if (transaction)
            {
                _dbi.EndTransaction();
                _dbi.BeginTransaction();
            }
            if (res2.AdditionalInfo is List<int> lampMfOrphanIds)
            {
                Locator.Resolve<LampRepository>().DeleteLampMF(lampMfOrphanIds, transaction);
            }
            if (transaction)
            {
                _dbi.EndTransaction();
                _dbi.BeginTransaction();
            }
            // The last delete below is not followed by an end and restart, so in transaction mode
            // it stays in the open transaction for the caller to finish.
            var res3 = CheckGeoHeightLEOOrphans(transaction);
            if (transaction)
            {
                _dbi.EndTransaction();
                _dbi.BeginTransaction();
            }
            if (res3.AdditionalInfo is List<int> geoHeightLEOOrphanIds)
            {
                Locator.Resolve<GeometryRepository>().DeleteGeometryHeightLEO(geoHeightLEOOrphanIds, transaction);
            }
        }

        /// <summary>
        /// imports the enumerations into gamtas database. To be called when a database is created.
        /// </summary>
        /// <returns></returns>
        public bool ImportEnums()
        {
            // &= on bools evaluates both sides, so every table is imported even after an earlier
            // failure, and the result is false if any import failed. Each import has its own
            // transaction, so tables imported successfully stay imported.
            var result = true;
            result &= ImportTableNames();
            result &= ImportEnum(Enum.GetValues(typeof(NodeTypes)), TableNames.NodeType.ToString());
            result &= ImportEnum(Enum.GetValues(typeof(NodeSubTypes)), TableNames.NodeSubType.ToString());
            // These two lookup tables have a DialDefined column and are filled with DialDefined =
            // 1.
            result &= ImportEnum(Enum.GetValues(typeof(LanguageDependentInfoTypes)), TableNames.LanguageDependentInfoType.ToString(), true);
            result &= ImportEnum(Enum.GetValues(typeof(InfoTypes)), TableNames.InformationType.ToString(), true);
            return result;
        }

        private bool ImportTableNames()
        {
            // Becomes false on any exception from starting the transaction, the delete or an
            // insert; that value picks between ending and rolling back the transaction below.
            var magicIsWorking = true;
            try
            {
                // The table is emptied and refilled in one transaction, so a failure rolls back to
                // the previous contents.
                BeginTransaction();
                _ = ExecuteDBNonQuery("DELETE FROM TableName", null, true);
                // Enum.GetValues returns one entry per member name, and names sharing a number
                // would insert the same ID twice; Distinct keeps one per value.
                foreach (TableNames val in Enum.GetValues(typeof(TableNames)).Cast<TableNames>().Distinct())
                {
                    var commandParams =
                            new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                            {
                                new("[ID:]", OleDbType.Integer, (int)val),
                                new("[Content:]", OleDbType.VarWChar, val.ToString()),
                                new("[PrimaryKeyName:]", OleDbType.VarWChar, string.Empty)
                            };
                    _ = ExecuteDBNonQuery(@"INSERT INTO TableName ([ID], [Content], [PrimaryKeyName]) VALUES ([ID:], [Content:], [PrimaryKeyName:])", commandParams, true);
                }
            }
            catch
            {
                magicIsWorking = false;
            }
            // Ends the transaction only when every statement succeeded; otherwise all of them are
            // rolled back.
            if (magicIsWorking)
            {
                EndTransaction();
            }
            else
            {
                RollBackTransaction();
            }
            return magicIsWorking;
        }

        /// <summary>
        /// imports an enumaration into the given table
        /// </summary>
        /// <param name="enumValues"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private bool ImportEnum(Array enumValues, string tableName)
        {
            // The table name is formatted into the SQL inside brackets, and callers pass
            // TableNames enum names.
            var clearTableString = string.Format("DELETE FROM [{0}]", tableName);
            var insertString = string.Format("INSERT INTO [{0}] (ID, [Label]) VALUES ([ID:], [Label:])", tableName);
            var magicIsWorking = true;
            // The transaction starts before the try block; the delete and all inserts then succeed
            // or roll back together.
            BeginTransaction();
            try
            {
                _ = ExecuteDBNonQuery(clearTableString, null, true);
                // Boxed enum values compare by value, so Distinct drops names that share a number.
                // Unboxing with (int) needs an int-based enum; any other base type throws, is
                // caught and makes the import fail.
                foreach (var enumval in enumValues.Cast<object>().Distinct())
                {
                    var commandParams =
                            new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                            {
                                new("ID:", OleDbType.Integer, (int)enumval),
                                new("Label:", OleDbType.VarWChar, enumval.ToString())
                            };
                    _ = ExecuteDBNonQuery(insertString, commandParams, true);
                }
            }
            catch
            {
                magicIsWorking = false;
            }
            // A failed insert leaves the table as it was before the delete, because the rollback
            // undoes the whole transaction.
            if (magicIsWorking)
            {
                EndTransaction();
            }
            else
            {
                RollBackTransaction();
            }
            return magicIsWorking;
        }

        /// <summary>
        /// imports an enumaration into the given table
        /// </summary>
        /// <param name="enumValues"></param>
        /// <param name="tableName"></param>
        /// <param name="dialDefined"></param>
        /// <returns>true if succeeded, false otherwise</returns>
        private bool ImportEnum(Array enumValues, string tableName, bool dialDefined)
        {
            // Same steps as the overload above, with one more column that is set to 1 or 0 for
            // every row.
            var clearTableString = string.Format("DELETE FROM [{0}]", tableName);
            var insertString = string.Format("INSERT INTO [{0}] (ID, [Label], [DialDefined]) VALUES ([ID:], [Label:], [DialDefined:])", tableName);
            var magicIsWorking = true;
            BeginTransaction();
            try
            {
                _ = ExecuteDBNonQuery(clearTableString, null, true);
                // Every row gets the same DialDefined value, taken from the dialDefined argument.
                foreach (var enumval in enumValues.Cast<object>().Distinct())
                {
                    var commandParams =
                            new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                            {
                                new("ID:", OleDbType.Integer, (int)enumval),
                                new("Label:", OleDbType.VarWChar, enumval.ToString()),
                                new("DialDefined:", OleDbType.Integer, dialDefined ? 1 : 0)
                            };
                    _ = ExecuteDBNonQuery(insertString, commandParams, true);
                }
            }
            catch
            {
                magicIsWorking = false;
            }
            // Ends the transaction on success and rolls it back on failure, as the other import
            // methods do.
            if (magicIsWorking)
            {
                EndTransaction();
            }
            else
            {
                RollBackTransaction();
            }
            return magicIsWorking;
        }

        /// <summary>
        /// Checks the language dependent information and returns the list of orphan ids
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public CheckInfo CheckLangDepInfoOrphans(bool transaction)
        {
            var result = new CheckInfo();
            // With a closed connection, no query runs, Result is false and AdditionalInfo is left
            // unset, so CleanUpUnusedInfos deletes nothing.
            if (_dbi.State == ConnectionState.Open)
            {
                // The LEFT JOIN with an IS NULL filter keeps entries that no
                // LanguageDependentInfoLink row uses as a child.
                var query = @"SELECT DISTINCT LanguageDependentInfo.ID
                FROM LanguageDependentInfo LEFT JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID
                WHERE (((LanguageDependentInfoLink.ChildID) Is Null));";
                using (var dt = ExecuteDBQuery(query, null, transaction))
                {
                    var count = dt.Rows.Count;
                    // Result is true only when there are no orphans; the ID list is attached even
                    // when it is empty.
                    result.Result = count == 0;
                    if (count != 0)
                    {
                        result.Message = "Some language dependent information are unlinked!";
                    }

                    var resultlist = new List<int>(dt.Rows.Count);
                    result.AdditionalInfo = resultlist;
                    if (count > 0)
                    {
                        for (var i = 0; i < count; i++)
                        {
                            var id = Convert.ToInt32(dt.Rows[i]["ID"]);
                            resultlist.Add(id);
                        }
                    }
                }
            }
            else
            {
                result.Result = false;
            }
            return result;
        }

        /// <summary>
        /// Checks the Information Table and returns the orphan children
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public CheckInfo CheckInformationOrphans(bool transaction)
        {
            var result = new CheckInfo();
            if (_dbi.State == ConnectionState.Open)
            {
                // Same LEFT JOIN pattern over Information and InformationLink: a row with no link
                // as a child counts as an orphan.
                var query = @"SELECT DISTINCT Information.ID AS ID
                FROM Information LEFT JOIN InformationLink ON Information.ID = InformationLink.ChildID
                WHERE (((InformationLink.ChildID) Is Null));";
                using (var dt = ExecuteDBQuery(query, null, transaction))
                {
                    var count = dt.Rows.Count;
                    var resultlist = new List<int>(dt.Rows.Count);
                    result.AdditionalInfo = resultlist;
                    // An empty list with Result true means every information row is linked.
                    result.Result = count == 0;
                    if (count != 0)
                    {
                        result.Message = "Not all information are linked.!";
                    }

                    if (count > 0)
                    {
                        for (var i = 0; i < count; i++)
                        {
                            var id = Convert.ToInt32(dt.Rows[i]["ID"]);
                            resultlist.Add(id);
                        }
                    }
                }
            }
            else
            {
                result.Result = false;
            }
            return result;
        }

        /// <summary>
        /// Checks the Lamp MF Table and returns the orphan children
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public CheckInfo CheckLampMFOrphans(bool transaction)
        {
            var result = new CheckInfo();
            if (_dbi.State == ConnectionState.Open)
            {
                // Gathers every LampMF ID referenced as a child in the generic Link table; LampMF
                // rows not in that set are orphans.
                var query = "SELECT DISTINCT ChildID FROM Link WHERE Link.ChildTableNameID = [ChildTable:];";
                var commandParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("ChildTable", OleDbType.Integer, (int)TableNames.LampMF)
                };

                // Builds an SQL list such as "(3,8,11)". With no links it becomes "(-1)", so the
                // NOT IN query is still valid and returns every LampMF row.
                var translationBuilder = new StringBuilder("(");
                using (var dt = ExecuteDBQuery(query, commandParams, transaction))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            _ = translationBuilder.Append(Convert.ToInt32(dr["ChildID"]));
                            _ = translationBuilder.Append(',');
                        }
                        // Drops the trailing comma left by the loop before closing the bracket.
                        _ = translationBuilder.Remove(translationBuilder.Length - 1, 1);
                        _ = translationBuilder.Append(')');
                    }
                    else
                    {
                        _ = translationBuilder.Append("-1)");
                    }
                }
                // The list is concatenated into the SQL text; it holds only integers produced by
                // Convert.ToInt32.
                query = "SELECT ID FROM LampMF WHERE LampMF.ID NOT IN " + translationBuilder;

                using var dt1 = ExecuteDBQuery(query, null, transaction);
                var count = dt1.Rows.Count;
                result.Result = count == 0;
                var resultlist = new List<int>(count);
                result.AdditionalInfo = resultlist;
                // When orphans exist, the method returns here with the list and without setting
                // Message.
                if (count > 0)
                {
                    foreach (DataRow dr in dt1.Rows)
                    {
                        var id = Convert.ToInt32(dr["ID"]);
                        resultlist.Add(id);
                    }
                    return result;
                }
                result.Message = "Not all lamp MF are linked.!";
            }
            else
            {
                result.Result = false;
            }
            return result;
        }

        /// <summary>
        /// Checks the GeometryHeightLightEmittingObject Table and returns the orphan children
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public CheckInfo CheckGeoHeightLEOOrphans(bool transaction)
        {
            var result = new CheckInfo();
            if (_dbi.State == ConnectionState.Open)
            {
                // Same two-query method as the LampMF check, but with Link children of the
                // GeometryHeightLightEmittingObject table.
                var query = "SELECT DISTINCT ChildID FROM Link WHERE Link.ChildTableNameID = [ChildTable:];";
                var commandParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("ChildTable", OleDbType.Integer, (int)TableNames.GeometryHeightLightEmittingObject)
                };

                // Builds the same "(id,id,...)" list, or "(-1)" when no links exist.
                var translationBuilder = new StringBuilder("(");
                using (var dt = ExecuteDBQuery(query, commandParams, transaction))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            _ = translationBuilder.Append(Convert.ToInt32(dr["ChildID"]));
                            _ = translationBuilder.Append(',');
                        }
                        _ = translationBuilder.Remove(translationBuilder.Length - 1, 1);
                        _ = translationBuilder.Append(')');
                    }
                    else
                    {
                        _ = translationBuilder.Append("-1)");
                    }
                }
                // Rows whose IDs do not appear in the list are the orphans.
                query = "SELECT ID FROM GeometryHeightLightEmittingObject WHERE ID NOT IN " + translationBuilder;

                using var dt1 = ExecuteDBQuery(query, null, transaction);
                var count = dt1.Rows.Count;
                result.Result = count == 0;
                var resultlist = new List<int>(count);
                result.AdditionalInfo = resultlist;
                // When orphans exist, the method returns here with the list and without setting
                // Message.
                if (count > 0)
                {
                    foreach (DataRow dr in dt1.Rows)
                    {
                        var id = Convert.ToInt32(dr["ID"]);
                        resultlist.Add(id);
                    }
                    return result;
                }
                result.Message = "Not all geometry height leo entries are linked.!";
            }
            else
            {
                result.Result = false;
            }
            return result;
        }

        /// <summary>
        /// returns a list of Nodeids that have a certain information attatched
        /// </summary>
        /// <param name="information"></param>
        /// <param name="useTransaction"></param>
        /// <returns></returns>
        public List<int> GetNodeIdsWithInformation(Information information, bool useTransaction)
        {
            var result = new List<int>();

            // All four fields must match. Content is compared with Like, so wildcard characters in
            // information.Content act as patterns. A node linked to several matching rows appears
            // once for each.
            var query = @"SELECT InformationLink.ParentID AS NodeID FROM Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID WHERE (((Information.InformationTypeID)=[InformationTypeID:]) AND ((Information.DialDefined)=[DialDefined:]) AND ((Information.Content) Like [Content:]) AND ((Information.NumericContent)=[NumericContent:]));";

            var commandParams =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("InformationTypeID:", OleDbType.Integer, information.InformationTypeID),
                    new("DialDefined:", OleDbType.Integer, information.DialDefined),
                    new("Content:", OleDbType.VarWChar, information.Content),
                    new("NumericContent:", OleDbType.Double, information.NumericContent)
                };

            using var dt = ExecuteDBQuery(query, commandParams, useTransaction);
            var rows = dt.Rows.Cast<DataRow>();
            // NULL parent IDs are skipped; the direct (int) cast needs an integer column.
            foreach (DataRow dr in rows)
            {
                if (dr[0] != DBNull.Value)
                {
                    result.Add((int)dr[0]);
                }
            }

            return result;
        }

        /// <summary>
        /// returns a number of nodes in DB
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int GetNoNodes(bool transaction)
        {
            // count(ID) counts the non-null IDs in Node.
            var query = "SELECT count(ID) AS NoNodes FROM Node";
            using var dt = ExecuteDBQuery(query, null, transaction);
            // -1 is returned only if the query gives back no row at all.
            return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0]["NoNodes"]) : -1;
        }


        /// <summary>
        /// Does nothing if the database file is missing. Otherwise it runs the compaction tool
        /// under a named mutex so that only one holder at a time works on the file. waitForExit
        /// limits how long the tool may run, and null means no limit.
        /// </summary>
        public void RepairAndCompactDatabase(TimeSpan? waitForExit = null) 
        {
            var storage = Locator.Resolve<RepositoryStorage>();

            var dbPath = storage.DbPath;
            // The tool gets a second path with ".BAK" appended, for example "structure.mdb"
            // becomes "structure.mdb.BAK".
            var bakPath = dbPath + ".BAK";

            if (!System.IO.File.Exists(storage.DbPath))
                return;

            var mutexCreatedNew = false;
            // Processes that use the same name get the same mutex; initiallyOwned is false, so
            // ownership is taken only by WaitOne below.
            var mutex = new Mutex(false, "Structure.RepairAndCompressConsole.exe", out mutexCreatedNew);

            // Only the process that creates the mutex sets its access rule. Everyone gets full
            // control so processes under other accounts can open and wait on it. Mutex security
            // exists on Windows only.
            if (mutexCreatedNew && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var mutexsecurity = new MutexSecurity();
                var mutexaccessrule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null!), MutexRights.FullControl, AccessControlType.Allow);
                mutexsecurity.AddAccessRule(mutexaccessrule);
                mutex.SetAccessControl(mutexsecurity);
            }

            var hasMutex = false;
            try
            {
                // WaitOne with no timeout blocks until no other holder has the mutex.
                hasMutex = mutex.WaitOne();
                RepairAndCompactDatabaseInternal(dbPath, bakPath, waitForExit);
            }
            finally
            {
                try
                {
                    // Runs whether the tool succeeded, failed or timed out: any file left at the
                    // .BAK path replaces the database file.
                    if (System.IO.File.Exists(bakPath))
                        System.IO.File.Move(bakPath, dbPath, overwrite: true);
                }
                catch { //Move does not matter if file is in use or so!
                }
                // Only the owner may release the mutex, so it is released only when WaitOne
                // returned true; it is disposed in every case.
                if (hasMutex)
                    mutex.ReleaseMutex();
                mutex.Dispose();
            }       
        }

        /// <summary>
        /// Starts the tool, collects everything it writes to standard output and standard error,
        /// and throws if it times out or exits with a code other than 0.
        /// </summary>
        private static void RepairAndCompactDatabaseInternal(string dbPath, string bakPath, TimeSpan? waitForExit = null)
        {
            var stringBuilder = new StringBuilder();
            // Output and error lines arrive through events on separate threads, so appends to the
            // shared builder are serialized with this lock. The lines are appended without
            // separators.
            var logLock = new Lock();
            void LogHandler(object sender, DataReceivedEventArgs e)
            {
                lock (logLock)
                {
                    _ = stringBuilder.Append(e.Data);
                }
            };

            using var process = CreateRepairAndCompactDatabaseProcess(dbPath, bakPath);
            // Redirection must be set before Start, because BeginOutputReadLine and
            // BeginErrorReadLine need redirected streams.
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.OutputDataReceived += LogHandler;
            process.ErrorDataReceived += LogHandler;

            _ = process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            bool success;
            int exitCode = -1;            
            // With a limit, for example 30 seconds becomes 30000 ms. If the tool exits in time,
            // its exit code decides success. If not, the whole process tree is killed and awaited,
            // success stays false and exitCode stays -1.
            if (waitForExit != null)
            {
                success = process.WaitForExit((int)waitForExit.Value.TotalMilliseconds);
                if (success)
                    success = (exitCode = process.ExitCode) == 0;
                else
                {
                    process.Kill(true);
                    process.WaitForExit();
                }
            }
            else
            {
                // With no limit, this waits as long as the tool runs.
                process.WaitForExit();
                success = (exitCode = process.ExitCode) == 0;
            }
            // Stops the asynchronous reads and detaches the handlers before the process is
            // disposed at the end of the method.
            process.CancelErrorRead();
            process.CancelOutputRead();
            process.OutputDataReceived -= LogHandler;
            process.ErrorDataReceived -= LogHandler;

            // The message carries the exit code (-1 after a timeout) and the collected output. The
            // caller's finally block still moves the .BAK file and releases the mutex.
            if (!success)
                throw new Exception($"Unable to compact database! Exit code: {exitCode}. Log: {stringBuilder}");
        }

        /// <summary>
        /// Builds the process for the tool without starting it, passing the database and backup
        /// paths as two arguments; the caller starts and disposes it. The working directory and the
        /// executable both use the folder of this assembly. If no folder is found, the empty
        /// fallback makes Path.Combine return the bare file name.
        /// </summary>
        private static Process CreateRepairAndCompactDatabaseProcess(string dbPath, string bakPath)
        {
            // UseShellExecute must be false for output redirection. ArgumentList passes each path
            // as its own argument, quoted when it contains spaces. The tool is named by its path
            // beside this assembly: Mono looks for a bare name only in the current folder and PATH.
            return new Process()
            {
                StartInfo =
                {
                    WorkingDirectory = System.IO.Path.GetDirectoryName(typeof(StructureRepository).Assembly.Location) ?? string.Empty,
                    FileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(StructureRepository).Assembly.Location) ?? string.Empty, "Structure.RepairAndCompressConsole.exe"),
                    ArgumentList = { dbPath, bakPath },
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false
                }
            };
        }
    }
}
