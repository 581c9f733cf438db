/*
 * Counts nodes and table rows, deletes node links and information rows, reads and writes language
 * dependent texts with their translations, tells whether a node is marked deleted, and finds a
 * node's parent nodes. Every statement goes through ExecuteDBQuery or ExecuteDBNonQuery, and the
 * caller's transaction flag is passed along unchanged. Values reach the SQL through named
 * parameters that stand for the bracketed [Name:] placeholders. Parent lookup has two paths: when
 * RepositoryStorage enables both the catalogue and node caches, GetTopNodes reads a nested map
 * that GetParentNodes builds and keeps in the shared object cache; otherwise it queries NodeLink
 * directly. IsNodeMarkedDeleted also consults ArticleRepository, resolved through Locator, when no
 * deleted-status information row is found.
 */
using Dial.Data;
using Dial.Data.OleDatabases;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Provides necessary typecasting to work with the Structure database.
    /// </summary>
    internal partial class StructureRepository : DataRepository
    {
        /// <summary>
        /// Returns number of nodes of specified type.
        /// </summary>
        /// <param name="nodeType">Type of nodes.</param>
        /// <returns>Number of nodes</returns>
        public int GetNoNodesByType(NodeTypes nodeType, bool transaction)
        {
            // count(ID) with no GROUP BY yields a single row even when no node matches, so the
            // usual result is 0 or more; -1 is returned only if the result table has no rows at
            // all.
            const string query = "SELECT count(ID) AS NoNodes " +
                                 "FROM Node WHERE NodeTypeID=[NodeTypeID:]";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)nodeType)
            };

            using (var table = ExecuteDBQuery(query, parameters, transaction))
            {
                return table.Rows.Count > 0 ? Convert.ToInt32(table.Rows[0]["NoNodes"]) : -1;
            }
        }

        /// <summary>
        /// Returns number of nodes of specified type.
        /// </summary>
        /// <param name="nodeType">Type of nodes.</param>
        /// <param name="nodeSubType">SubType of nodes.</param>
        /// <returns>Number of nodes</returns>
        public int GetNoNodesByType(NodeTypes nodeType, NodeSubTypes nodeSubType, bool transaction)
        {
            // Works like the single-type overload, but both ids must match; a node with the right
            // type and another subtype is not counted.
            const string query = "SELECT count(ID) AS NoNodes " +
                                 "FROM Node WHERE NodeTypeID=[NodeTypeID:] AND NodeSubTypeID=[NodeSubTypeID:]";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)nodeType),
                new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, (int)nodeSubType)
            };

            using (var table = ExecuteDBQuery(query, parameters, transaction))
            {
                // As above, -1 means the result table had no rows; a query that matches no node
                // gives 0.
                return table.Rows.Count > 0 ? Convert.ToInt32(table.Rows[0]["NoNodes"]) : -1;
            }
        }

        /// <summary>
        /// Returns number of entries in the specified table.
        /// </summary>
        /// <param name="tableName">Name of table.</param>
        /// <returns>Number of entries.</returns>
        public int GetNoEntries(string tableName, bool transaction)
        {
            // A table name cannot be a parameter, so it is built into the SQL text: leading and
            // trailing brackets are stripped, any remaining ] is doubled, and the result is
            // wrapped in brackets. Example: "[My]Table]" trims to "My]Table", becomes "My]]Table"
            // and ends as "[My]]Table]"; null becomes "[]".
            var query = "SELECT count(*) AS NoEntries FROM [" +
                        (tableName ?? string.Empty).Trim('[', ']').Replace("]", "]]") + "]";

            // The query has no placeholders, so an empty parameter collection is passed.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            using (var table = ExecuteDBQuery(query, parameters, transaction))
            {
                return table.Rows.Count > 0 ? Convert.ToInt32(table.Rows[0]["NoEntries"]) : -1;
            }
        }


        /// <summary>
        /// Deletes all node links from the specified parent node.
        /// </summary>
        /// <param name="parentID">Parent node id.</param>
        public void DeleteSubNodeLinks(int parentID, bool transaction)
        {
            // Only the NodeLink rows are removed; the parent node and its former children stay in
            // Node.
            const string query = "DELETE FROM NodeLink WHERE ParentID=[ParentID:]";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ParentID", OleDbType.Integer, parentID)
            };

            // The affected row count is discarded, so a parent with no links passes silently.
            ExecuteDBNonQuery(query, parameters, transaction);
        }

        /// <summary>
        /// Deletes the specified information.
        /// </summary>
        /// <param name="infoIDs">Information ids.</param>
        public void DeleteInformation(List<int> infoIDs, bool transaction)
        {
            // The statement keeps a {0} format placeholder; DeleteBatch receives it together with
            // the id list and the transaction flag.
            DeleteBatch("DELETE FROM Information WHERE ID In ({0})", infoIDs, transaction);
        }

        /// <summary>
        /// Deletes the specified language dependent information.
        /// </summary>
        /// <param name="infoIDs">Information ids.</param>
        public void DeleteLangDepInformation(List<int> infoIDs, bool transaction)
        {
            // Same pattern as DeleteInformation, against LanguageDependentInfo; every language row
            // that shares one of the ids matches the WHERE clause.
            DeleteBatch("DELETE FROM LanguageDependentInfo WHERE ID In ({0})", infoIDs, transaction);
        }

        /// <summary>
        /// Gets the specified language dependent information. If a translation for the specified language is availabe
        /// in the requested language, the translation will be provided. Otherwise, the master language will be set.
        /// </summary>
        /// <param name="ldiID">Language dependent information id</param>
        /// <param name="langID">Language id.</param>
        /// <returns></returns>
        public LanguageDependentInformation GetLanguageDependentInformation(int ldiID, int langID, bool transaction)
        {
            // Stays null until the first row is read, so an id with no rows returns null.
            LanguageDependentInformation langDepInfo = null;
            // One LanguageDependentInfo id can have several rows, one per LanguageID; all of them
            // are read and merged into a single object below.
            const string query = @"SELECT * FROM LanguageDependentInfo WHERE ID=[ID:]";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, ldiID)
            };

            using (var table = ExecuteDBQuery(query, parameters, transaction))
            {
                int noRows = table.Rows.Count;
                for (int i = 0; i < noRows; i++)
                {
                    int id = Convert.ToInt32(table.Rows[i]["ID"]);
                    int dialDefined = Convert.ToInt32(table.Rows[i]["DialDefined"]);
                    int ldiTypeId = Convert.ToInt32(table.Rows[i]["LanguageDependentInfoTypeID"]);
                    int currLangId = Convert.ToInt32(table.Rows[i]["LanguageID"]);
                    // Content is trimmed before it is stored, whether it becomes the main content
                    // or a translation.
                    string content = ((string)table.Rows[i]["Content"]).Trim();

                    var typeName = string.Empty;

                    //Column "LanguageDependentInfoLink.TypeName" might not exist
                    try
                    {
                        // The lookup is guarded by a column check and an empty catch, so any
                        // failure here leaves typeName empty and the read goes on.
                        if (table.Columns.IndexOf("LanguageDependentInfoLink.TypeName") >= 0)
                        {
                            typeName = table.Rows[i]["LanguageDependentInfoLink.TypeName"].ToString();
                        }
                    }
                    catch
                    {
                    }

                    // The first row decides the shared fields ID, type id, DialDefined and
                    // TypeName; later rows only add content.
                    if (langDepInfo == null) //Init
                    {
                        // If the first row is already in the requested language, its text becomes
                        // Content.
                        if (currLangId == langID)
                            langDepInfo = new LanguageDependentInformation
                            {
                                ID = id,
                                Content = content,
                                InformationTypeID = ldiTypeId,
                                DialDefined = dialDefined,
                                LangID = currLangId,
                                TypeName = typeName
                            };
                        else //Store dummy values until correct entry is found
                        {
                            // Otherwise LangID is set to the requested langID rather than the
                            // row's language, Content is left unset, and the row's text goes into
                            // Translations under its own language id. Example: langID 2 with rows
                            // in languages 1 then 2 gives LangID 2 and Translations {1: text1},
                            // and Content becomes text2 when the second row is read.
                            langDepInfo = new LanguageDependentInformation
                            {
                                ID = id,
                                InformationTypeID = ldiTypeId,
                                DialDefined = dialDefined,
                                LangID = langID,
                                TypeName = typeName
                            };
                            langDepInfo.Translations.Add(currLangId, content);
                        }
                    }
                    else
                    {
                        // Later rows either supply Content for the requested language or add a
                        // translation; if no row matches langID, Content is never assigned here.
                        if (currLangId == langID)
                            langDepInfo.Content = content;
                        else
                            langDepInfo.Translations.Add(currLangId, content);
                    }
                }

                return langDepInfo;
            }
        }

        /// <summary>
        /// Updates the specified language dependent information.
        /// </summary>
        /// <param name="langDepInfo">Language dependent info.</param>
        /// <returns>True if successful.</returns>
        public bool UpdateLanguageDependentInfo(LanguageDependentInformation langDepInfo, bool transaction)
        {
            // The same UPDATE serves the main text and each translation, with LangID switched; it
            // hits a row only when both ID and language match.
            const string query = @"UPDATE LanguageDependentInfo SET Content=[Content:] WHERE ID=[ID:] AND LanguageID=[LangID:]";
            // Insert used when a translation has no row yet; it copies ID, DialDefined and the
            // type id from the main record.
            const string saveTranslationQuery =
                "INSERT INTO LanguageDependentInfo (ID, LanguageID, DialDefined, LanguageDependentInfoTypeID, Content) " +
                "VALUES ([ID:], [LanguageID:], [DialDefined:], [LanguageDependentInfoTypeID:], [Content:])";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("Content", OleDbType.LongVarWChar, langDepInfo.Content),
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, langDepInfo.ID),
                new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langDepInfo.LangID)
            };

            // Unless exactly one row is updated, the method returns false at once and no
            // translation is written.
            if (ExecuteDBNonQuery(query, parameters, transaction) != 1)
                return false;

            bool success = true;

            // Translations are written only when SaveTranslations is set; otherwise only the
            // requested language's Content changes.
            if (langDepInfo.SaveTranslations)
            {
                //Foreach translation
                foreach (KeyValuePair<int, string> trans in langDepInfo.Translations)
                {
                    //First try update
                    var parameters2 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("Content", OleDbType.LongVarWChar, trans.Value),
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, langDepInfo.ID),
                        new OleDatabaseCommandParameter("LangID", OleDbType.Integer, trans.Key)
                    };

                    // An update count other than 1 is taken to mean the translation row is
                    // missing, and an insert is tried instead.
                    if (ExecuteDBNonQuery(query, parameters2, transaction) != 1)
                    {
                        //fails, try insert
                        var parameters3 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                        {
                            new OleDatabaseCommandParameter("ID", OleDbType.Integer, langDepInfo.ID),
                            new OleDatabaseCommandParameter("LanguageID", OleDbType.Integer, trans.Key),
                            new OleDatabaseCommandParameter("DialDefined", OleDbType.Integer, langDepInfo.DialDefined),
                            new OleDatabaseCommandParameter("LanguageDependentInfoTypeID", OleDbType.Integer, langDepInfo.InformationTypeID),
                            new OleDatabaseCommandParameter("Content", OleDbType.LongVarWChar, trans.Value)
                        };

                        // A failed insert makes the result false, but the loop goes on, and rows
                        // already written in this call are not undone by this method.
                        success &= (ExecuteDBNonQuery(saveTranslationQuery, parameters3, transaction) == 1);
                    }
                }
            }

            // True means the main update and every insert that was needed each affected exactly
            // one row.
            return success;
        }
        
        /// <summary>
        /// Two checks run in turn: first a linked Status information row whose content is the
        /// Deleted value, then the article status flag; the first match returns true.
        /// </summary>
        public bool IsNodeMarkedDeleted(int nodeId, bool transaction)
        {
            //article status
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeId),
                new OleDatabaseCommandParameter("Status", OleDbType.LongVarWChar, System.Convert.ToString((int)StructureEnums.Status.Deleted)),
                new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, (int)StructureEnums.InformationTypes.Status)
            };


            // The Deleted value is compared as text because Content holds text; only rows with
            // DialDefined=1 and the Status information type count.
            using (var table = ExecuteDBQuery(@"SELECT Node.ID, Node.NodeTypeID
            FROM Information INNER JOIN (Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) ON Information.ID = InformationLink.ChildID
            WHERE Node.ID=[NodeID:] AND Information.Content=[Status:] AND Information.DialDefined=1 AND Information.InformationTypeID=[InfoType:]", parameters, transaction))
            {
                // A match returns true without asking ArticleRepository.
                if (table.Rows.Count > 0)
                    return true;
            }

            //Check bit 16 of the article status
            var articleRep = Locator.Resolve<ArticleRepository>();
            // ANDing with 16 tests the single flag with value 16. Example: status 17 (16+1) gives
            // 16, so true; status 15 gives 0, so false.
            bool isMarkedDeleted = (articleRep.GetArticleStatus(nodeId, transaction) & 16) == 16;

            return isMarkedDeleted;
        }

        /// <summary>
        /// Returns the specified node's parent nodes. Used to move a node (on the tree) to a new place.
        /// </summary>
        /// <param name="nodeId">Node id.</param>
        /// <returns>List of parent nodes.</returns>
        public List<Node> GetTopNodes(int nodeId, bool transaction)
        {
            // Both cache flags must be on to use the cached parent map; otherwise the links are
            // queried on every call.
            var repStorage = Locator.Resolve<RepositoryStorage>();

            if (repStorage.UseCatalogueCache && repStorage.UseNodeCache)
            {
                // The map comes from the object cache, or GetParentNodes builds and stores it; it
                // holds only links whose ParentID is above 10, while the query branch below has no
                // such filter.
                var nodeTree = GetParentNodes(transaction);

                if (!nodeTree.TryGetValue(nodeId, out var tree))
                {
                    // A child with no links in the map has no parents, so an empty list is
                    // returned.
                    return new List<Node>();
                }
                else
                {
                    // The [-1][-1] bucket holds every parent of the child, whatever its type and
                    // subtype, in SortNo order; copying it keeps callers from changing the cached
                    // list.
                    return tree.TryGetValue(-1, out var anyType) && anyType.TryGetValue(-1, out var parents)
                        ? new List<Node>(parents)
                        : new List<Node>();
                }
            }
            else
            {
                var parentNodes = new List<Node>();
                // The joins with NodeType and NodeSubType drop parents whose type or subtype id
                // has no row in those tables; ordering by NodeLink.SortNo keeps the parents in
                // link order.
                const string query = @"SELECT Node.ID AS ParentID, Node.NodeTypeID, Node.NodeSubTypeID
            FROM ((NodeType INNER JOIN Node ON NodeType.ID = Node.NodeTypeID) INNER JOIN NodeSubType ON Node.NodeSubTypeID = NodeSubType.ID) INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID
            WHERE NodeLink.ChildID=[NodeID:]
            ORDER BY NodeLink.SortNo";

                var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeID:", OleDbType.Integer, nodeId)
            };

                using (var table = ExecuteDBQuery(query, parameters, transaction))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        var parentId = Convert.ToInt32(row["ParentID"]);
                        var nodeTypeId = Convert.ToInt32(row["NodeTypeID"]);
                        var nodeSubTypeId = Convert.ToInt32(row["NodeSubTypeID"]);
                        var nodeType = (NodeTypes)nodeTypeId;
                        var nodeSubType = (NodeSubTypes)nodeSubTypeId;
                        parentNodes.Add(new Node(parentId, nodeType, nodeSubType));
                    }
                }

                // Empty when the node has no parent links.
                return parentNodes;
            }
        }

        /// <summary>
        /// Returns the specified node's parent nodes. Used to move a node (on the tree) to a new place.
        /// </summary>
        /// <param name="id">Node id.</param>
        /// <param name="tableId">Linked table id.</param>
        /// <returns>List of parent nodes.</returns>
        public List<Node> GetTopNodes(int id, int tableId, bool transaction)
        {
            // Works like the other overload but reads the generic Link table, limited to children
            // from the table given by tableId, and has no cached path.
            var parentNodes = new List<Node>();
            const string query = @"SELECT Node.ID AS ParentID, Node.NodeTypeID, Node.NodeSubTypeID
            FROM ((NodeType INNER JOIN Node ON NodeType.ID = Node.NodeTypeID) INNER JOIN NodeSubType ON Node.NodeSubTypeID = NodeSubType.ID) INNER JOIN [Link] ON Node.ID = [Link].ParentID
            WHERE [Link].ChildID=[NodeID:] AND [Link].ChildTableNameID=[TableNameID:]
            ORDER BY [Link].SortNo";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeID:", OleDbType.Integer, id),
                new OleDatabaseCommandParameter("TableNameID:", OleDbType.Integer, tableId),
            };

            using (var table = ExecuteDBQuery(query, parameters, transaction))
            {
                foreach (DataRow row in table.Rows)
                {
                    var parentId = Convert.ToInt32(row["ParentID"]);
                    var nodeTypeId = Convert.ToInt32(row["NodeTypeID"]);
                    var nodeSubTypeId = Convert.ToInt32(row["NodeSubTypeID"]);
                    var nodeType = (NodeTypes)nodeTypeId;
                    var nodeSubType = (NodeSubTypes)nodeSubTypeId;
                    parentNodes.Add(new Node(parentId, nodeType, nodeSubType));
                }
            }

            return parentNodes;
        }

        /// <summary>
        /// Returns a list of node by node type.
        /// </summary>
        /// <param name="nodeType">Type of node.</param>
        /// <param name="nodeSubType">Subtype of node.</param>
        /// <returns>List of nodes.</returns>
        public List<Node> GetNodeListByType(int nodeType, int nodeSubType, bool transaction)
        {
            // Takes raw ints instead of the enums, so any ids can be passed; no match gives an
            // empty list, never null.
            var nodeList = new List<Node>();
            const string query = @"SELECT ID, NodeTypeID, NodeSubTypeID FROM Node
                WHERE NodeTypeID = [nodeType:] AND NodeSubTypeID = [nodeSubType:];";
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("nodeType:", OleDbType.Integer, nodeType),
                new OleDatabaseCommandParameter("nodeSubType:", OleDbType.Integer, nodeSubType),
            };
            using (var table = ExecuteDBQuery(query, parameters, transaction))
            {
                foreach (DataRow row in table.Rows)
                {
                    var id = Convert.ToInt32(row["ID"]);
                    var typeId = Convert.ToInt32(row["NodeTypeID"]);
                    var subTypeId = Convert.ToInt32(row["NodeSubTypeID"]);
                    nodeList.Add(new Node(id, (NodeTypes)typeId, (NodeSubTypes)subTypeId));
                }
            }

            return nodeList;
        }

        /// <summary>
        /// Returns the specified node.
        /// </summary>
        /// <param name="updateGuid">Update GUID</param>
        /// <returns>Node.</returns>
        public Node GetNodeByUpdateGUID(string updateGuid, bool transaction)
        {
            // Matches any Information row whose Content equals the string, whatever its
            // information type, and returns the node linked as its parent.
            const string query = @"SELECT  Node.ID AS NodeID, Node.NodeTypeID, Node.NodeSubTypeID FROM Information INNER JOIN (Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) ON Information.ID = InformationLink.ChildID WHERE (((Information.Content)=[GUID:]));";
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("GUID", OleDbType.LongVarWChar, updateGuid),
            };
            using (var table = ExecuteDBQuery(query, parameters, transaction))
            {
                // With several matches only the first row is used; the query has no ORDER BY, so
                // which row comes first is not fixed.
                if (table.Rows.Count > 0)
                {
                    // Values go through ToString before Convert.ToInt32, so they are parsed from
                    // text.
                    var id = Convert.ToInt32(table.Rows[0]["NodeID"].ToString());
                    var typeId = Convert.ToInt32(table.Rows[0]["NodeTypeID"].ToString());
                    var subTypeId = Convert.ToInt32(table.Rows[0]["NodeSubTypeID"].ToString());
                    return new Node(id, (NodeTypes)typeId, (NodeSubTypes)subTypeId);
                }
                // null signals that no Information row matched.
                return null;
            }
        }

        /// <summary>
        /// Gets all parent nodes in the database as a dictionary
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private Dictionary<int, Dictionary<int, Dictionary<int, List<Node>>>> GetParentNodes(bool transaction)
        {
            // The cache is read only when both flags are on, but the map is stored below when
            // UseCatalogueCache alone is on.
            var repStore = Locator.Resolve<RepositoryStorage>();
            if (repStore.UseCatalogueCache && repStore.UseNodeCache)
            {
                // "partennodes" is the key for both this read and the store below, so the two must
                // stay equal.
                if (repStore.ObjectCache.TryGetItem("partennodes", out var val))
                {
                    // Slot 0 of ObjectCacheStats counts cache reads; slot 1 counts stores.
                    repStore.ObjectCacheStats[0]++; //read from cache
                    // The cached instance itself is returned, so a caller that changes it changes
                    // every later read; GetTopNodes copies the list it hands out.
                    return (Dictionary<int, Dictionary<int, Dictionary<int, List<Node>>>>)val;
                }
            }

            // childid -> nodetypeid -> nodesubtypeid
            var nodeMap = new Dictionary<int, Dictionary<int, Dictionary<int, List<Node>>>>();

            // Links whose ParentID is 10 or less are left out. Rows come sorted by SortNo, so each
            // bucket list keeps its parents in that order.
            const string query = "SELECT l.ParentID, l.ChildID, n.NodeTypeID, n.NodeSubTypeID FROM NodeLink as l INNER JOIN Node as n ON l.ParentID = n.ID WHERE l.ParentID > 10 ORDER BY l.SortNo;";

            // The query has no placeholders, so null is passed instead of a parameter collection.
            using (var table = ExecuteDBQuery(query, null, transaction))
            {
                foreach (DataRow row in table.Rows)
                {
                    var childId = Convert.ToInt32(row["ChildID"]);
                    var parentId = Convert.ToInt32(row["ParentID"]);

                    var nodeTypeId = Convert.ToInt32(row["NodeTypeID"]);
                    var subNodeTypeId = Convert.ToInt32(row["NodeSubTypeID"]);

                    var nodeType = (NodeTypes)nodeTypeId;
                    var subNodeType = (NodeSubTypes)subNodeTypeId;

                    // One Node instance is shared by all four buckets that this link fills.
                    var node = new Node(parentId, nodeType, subNodeType);

                    //add two entries for this, as we are not sure if we will search with the specific nodesupertypeid or -1
                    int[] nodetypes = new[]
                    {
                        nodeTypeId, -1
                    };
                    int[] subnodetypes = new[]
                    {
                        subNodeTypeId, -1
                    };

                    // Each link is stored under four keys: (type, subtype), (type, -1), (-1,
                    // subtype) and (-1, -1), where -1 stands for any. Example: parent 20 of type
                    // 3, subtype 5, linked to child 40, lands in map[40][3][5], [3][-1], [-1][5]
                    // and [-1][-1]. A second parent 30 of type 3, subtype 6, adds new lists at
                    // [3][6] and [-1][6] and joins 20 in [3][-1] and [-1][-1].
                    if (nodeMap.TryGetValue(childId, out var childNode))
                    {
                        foreach (var nodetype in nodetypes)
                        {
                            // An existing type entry gets the node added to its subtype list and
                            // to its -1 list, and either list is created when absent.
                            if (childNode.TryGetValue(nodetype, out var typeEntry))
                            {
                                foreach (var subnodetype in subnodetypes)
                                {
                                    if (typeEntry.TryGetValue(subnodetype, out var subtypeEntry))
                                    {
                                        subtypeEntry.Add(node);
                                    }
                                    else
                                    {
                                        typeEntry[subnodetype] = new List<Node>(1) { node };
                                    }
                                }
                            }
                            else
                            {
                                // A type level not yet seen for this child gets a new entry
                                // holding both the subtype list and the -1 list.
                                childNode.Add(nodetype, new Dictionary<int, List<Node>>() { { subNodeTypeId, new List<Node>(1) { node } }, { -1, new List<Node>(1) { node } } });
                            }
                        }
                    }
                    else
                    {
                        // The first link for a child builds all four buckets at once.
                        nodeMap.Add(childId, new Dictionary<int, Dictionary<int, List<Node>>>
                        {
                            { nodeTypeId, new Dictionary<int, List<Node>>() {
                                { subNodeTypeId, new List<Node>(1) { node } }, { -1, new List<Node>(1) { node } } } },
                            { -1, new Dictionary<int, List<Node>>()
                                        {
                                            {subNodeTypeId, new List<Node>(1) { node } }, { -1, new List<Node>(1) { node } } } }
                        });
                    }
                }

                // The map is stored even when UseNodeCache is off, though GetTopNodes reads it
                // only when both flags are on.
                if (repStore.UseCatalogueCache)
                {
                    repStore.ObjectCache.Add("partennodes", nodeMap);
                    repStore.ObjectCacheStats[1]++;
                }

                // The map just built is returned whether or not it was cached.
                return nodeMap;
            }
        }
    }
}
