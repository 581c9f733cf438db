/*
 * Reads and edits a tree of nodes kept in database tables. Node rows hold an ID, a type, a subtype
 * and a label. NodeLink rows join a parent ID to a child ID with a sort number. Other objects hang
 * off nodes through InformationLink, LanguageDependentInfoLink and a general Link table, which is
 * also keyed by the child's table ID. The sub-node readers run a parameterized query and hand the
 * rows to one shared helper that builds Node objects. The write and delete methods build SQL text
 * for each database dialect, then run it through ExecuteDBQuery or ExecuteDBNonQuery along with
 * the caller's transaction flag. On failure the methods differ: some return -1 or false, some
 * throw, and some ignore the affected-row count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Accessibility;
using Dial.Data;
using Dial.Data.OleDatabases;
using Dial.Data.OleDatabases.OleDbPreservingList.NameBasedReplacing;
using StructureEnums;

namespace Structure.Repositories
{
    internal partial class StructureRepository : DataRepository
    {
        /// <summary>
        /// Returns the children of a parent node that match both a type and a subtype, in the row
        /// order of the first NodeLink query, not by sort number. It splits the lookup into two
        /// plain queries instead of one join. For low parent IDs it hands the call to the ordered
        /// join overload instead.
        /// </summary>
        internal System.Collections.Generic.List<Node> GetSubNodesInternalFastUnordered(int parentNodeId, int nodeType, int nodeSubType, bool transaction)
        {
            // Parent IDs at or below TopNode.TranslatableObject take the sorted single-query path,
            // so callers get links ordered by sort number for those parents.
            if (parentNodeId <= StructureEnums.TopNode.TranslatableObject)
            {
                return GetSubNodesInternal(parentNodeId, nodeType, nodeSubType, transaction);
            }

            DataTable columnTable;
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeIDColumn, OleDbType.Integer, parentNodeId)
            };

            System.Collections.Generic.HashSet<int> childNodeIDs = new System.Collections.Generic.HashSet<int>();
            System.Collections.Generic.List<int> orderedChildNodeIDs = new System.Collections.Generic.List<int>();
            // There is no ORDER BY here. The order of the collected IDs, and so of the final
            // result, is whatever order the database returns the link rows in.
            using (DataTable childIDTable = ExecuteDBQuery($"SELECT {NodeLink.cTableName}.{NodeLink.cChildIDColumn} AS ChildID FROM {NodeLink.cTableName} WHERE {NodeLink.cTableName}.{NodeLink.cParentIDColumn}=[{Node.cNodeIDColumn}:]", parameters, transaction))
            {
                // Returning early skips the second query, which would otherwise be built with an
                // empty "in ()" list.
                if (childIDTable.Rows.Count == 0)
                {
                    return new System.Collections.Generic.List<Node>();
                }

                // The set feeds the IN list without repeats. The list keeps every link row, so a
                // child linked twice to the same parent ends up twice in the result.
                foreach (int childID in childIDTable.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["ChildID"])))
                {
                    childNodeIDs.Add(childID);
                    orderedChildNodeIDs.Add(childID);
                }
            }

            // The child IDs are written straight into the SQL text as a comma-separated list of
            // integers. For example, children 7, 3 and 9 produce "7, 3, 9". Type and subtype still
            // go in as named parameters.
            string idList = string.Join(", ", childNodeIDs.Select(i => i));
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeTypeIDColumn, OleDbType.Integer, nodeType),
                new OleDatabaseCommandParameter(Node.cNodeSubTypeIDColumn, OleDbType.Integer, nodeSubType),
            };
            // Of the listed children, this keeps only the nodes with the requested type and
            // subtype. Children of other types are simply not returned.
            string queryString = $"SELECT {Node.cTableName}.{Node.cIDColumn}, {Node.cTableName}.{Node.cNodeTypeIDColumn}, {Node.cTableName}.{Node.cNodeSubTypeIDColumn} FROM {Node.cTableName} " +
                $"WHERE {Node.cTableName}.{Node.cIDColumn} in ({idList}) " +
                $"AND {Node.cTableName}.{Node.cNodeTypeIDColumn}=[{Node.cNodeTypeIDColumn}:] AND {Node.cTableName}.{Node.cNodeSubTypeIDColumn}=[{Node.cNodeSubTypeIDColumn}:]";
            using (columnTable = ExecuteDBQuery(queryString, dbCommandParameters, transaction))
            {
                // This query selects the plain ID column with no alias, so the helper is told to
                // read Node.cIDColumn instead of "ChildID".
                Dictionary<int, Node> nodes = CreateNodeListFromGetSubNodeQuery(columnTable, Node.cIDColumn).ToDictionary(e => e.Id, e => e);
                System.Collections.Generic.List<Node> returnValue = new System.Collections.Generic.List<Node>();
                // Walks the first query's order and picks out only the IDs that matched. For
                // example, link order 7, 3, 9 where only 3 and 9 match gives [3, 9].
                foreach (int orderedChildNodeID in orderedChildNodeIDs)
                {
                    if (nodes.ContainsKey(orderedChildNodeID))
                    {
                        returnValue.Add(nodes[orderedChildNodeID]);
                    }
                }

                return returnValue;
            }
        }
        
        #region Get

        /// <summary>
        /// Gets all subnodes of a specific node.
        /// </summary>
        /// <param name="parentNodeId">Parent node ID</param>
        /// <returns>List of nodes</returns>
        private System.Collections.Generic.List<Node> GetSubNodesInternal(int parentNodeId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeIDColumn, OleDbType.Integer, parentNodeId)
            };

            // Joins NodeLink to Node so that each child's type and subtype come back in one query,
            // sorted by the link's sort number. The child ID is aliased "ChildID", which is the
            // field name passed to the row helper.
            string queryString = $"SELECT {Node.cTableName}.{Node.cIDColumn} AS ChildID, {Node.cTableName}.{Node.cNodeTypeIDColumn}, {Node.cTableName}.{Node.cNodeSubTypeIDColumn} " +
                $"FROM {NodeLink.cTableName} INNER JOIN {Node.cTableName} ON {NodeLink.cTableName}.{NodeLink.cChildIDColumn} = {Node.cTableName}.{Node.cIDColumn} " +
                $"WHERE {NodeLink.cTableName}.{NodeLink.cParentIDColumn}=[{Node.cNodeIDColumn}:] ORDER BY {NodeLink.cTableName}.{NodeLink.cSortNoColumn}";
            using (DataTable nodeTable = ExecuteDBQuery(queryString, parameters, transaction))
            {
                return CreateNodeListFromGetSubNodeQuery(nodeTable, "ChildID");
            }
        }

        /// <summary>
        /// Gets all subnodes of a specific node.
        /// </summary>
        /// <param name="parentNodeId">Parent node ID</param>
        /// <param name="nodeType">Node type ID</param>
        /// <returns>List of nodes</returns>
        private System.Collections.Generic.List<Node> GetSubNodesInternal(int parentNodeId, int nodeType, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeIDColumn, OleDbType.Integer, parentNodeId),
                new OleDatabaseCommandParameter(Node.cNodeTypeIDColumn, OleDbType.Integer, nodeType),
            };

            // Same joined query as the parent-only overload, plus a filter on the child's type.
            // The parameter names in the collection match the [Name:] placeholders in the text.
            string queryString = $"SELECT {Node.cTableName}.{Node.cIDColumn} AS ChildID, {Node.cTableName}.{Node.cNodeTypeIDColumn}, {Node.cTableName}.{Node.cNodeSubTypeIDColumn} " +
                $"FROM {NodeLink.cTableName} INNER JOIN {Node.cTableName} ON {NodeLink.cTableName}.{NodeLink.cChildIDColumn} = {Node.cTableName}.{Node.cIDColumn} " +
                $"WHERE {NodeLink.cTableName}.{NodeLink.cParentIDColumn}=[{Node.cNodeIDColumn}:] " +
                $"AND {Node.cTableName}.{Node.cNodeTypeIDColumn}=[{Node.cNodeTypeIDColumn}:] ORDER BY {NodeLink.cTableName}.{NodeLink.cSortNoColumn}";
            using (DataTable nodeTable = ExecuteDBQuery(queryString, parameters, transaction))
            {
                return CreateNodeListFromGetSubNodeQuery(nodeTable, "ChildID");
            }
        }

        /// <summary>
        /// Gets all subnodes of a specific node.
        /// </summary>
        /// <param name="parentNodeId">Parent node ID</param>
        /// <param name="nodeType">Node type ID</param>
        /// <param name="nodeSubType">Node sub type ID</param>
        /// <returns>List of nodes</returns>
        private System.Collections.Generic.List<Node> GetSubNodesInternal(int parentNodeId, int nodeType, int nodeSubType, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeIDColumn, OleDbType.Integer, parentNodeId),
                new OleDatabaseCommandParameter(Node.cNodeTypeIDColumn, OleDbType.Integer, nodeType),
                new OleDatabaseCommandParameter(Node.cNodeSubTypeIDColumn, OleDbType.Integer, nodeSubType)
            };

            // Filters on both type and subtype. This is also the ordered fallback used by
            // GetSubNodesInternalFastUnordered for low parent IDs.
            string queryString = $"SELECT {Node.cTableName}.{Node.cIDColumn} AS ChildID, {Node.cTableName}.{Node.cNodeTypeIDColumn}, {Node.cTableName}.{Node.cNodeSubTypeIDColumn} " +
                $"FROM {NodeLink.cTableName} INNER JOIN {Node.cTableName} ON {NodeLink.cTableName}.{NodeLink.cChildIDColumn} = {Node.cTableName}.{Node.cIDColumn} " +
                $"WHERE {NodeLink.cTableName}.{NodeLink.cParentIDColumn}=[{Node.cNodeIDColumn}:] AND {Node.cTableName}.{Node.cNodeTypeIDColumn}=[{Node.cNodeTypeIDColumn}:] " +
                $"AND {Node.cTableName}.{Node.cNodeSubTypeIDColumn}=[{Node.cNodeSubTypeIDColumn}:] ORDER BY {NodeLink.cTableName}.{NodeLink.cSortNoColumn}";
            using (DataTable nodeTable = ExecuteDBQuery(queryString, parameters, transaction))
            {
                return CreateNodeListFromGetSubNodeQuery(nodeTable, "ChildID");
            }
        }
        
        #endregion

        /// <summary>
        /// Check whether type caching is sensful
        /// </summary>
        /// <returns>True if nodeType is sensful to cache</returns>
        private static bool IsNodeTypeCachable(int nodeType)
        {
            bool returnValue;
            // GeneralInfo is the only node type reported as not cachable. Every other value,
            // including ones not defined in the enum, returns true.
            if (nodeType == (int)StructureEnums.NodeTypes.GeneralInfo)
            {
                returnValue = false;
            }
            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Creates a list of nodes from a query from any GetSubnodes method
        /// </summary>
        /// <param name="nodeTable">Table with result from db query</param>
        /// <returns>List of nodes</returns>
        private static System.Collections.Generic.List<Node> CreateNodeListFromGetSubNodeQuery(DataTable nodeTable, string idField)
        {
            // The list is sized to the row count up front, because every row becomes exactly one
            // Node.
            System.Collections.Generic.List<Node> nodeList = new System.Collections.Generic.List<Node>(nodeTable.Rows.Count);
            foreach (DataRow row in nodeTable.Rows)
            {
                // The ID column name comes from the caller because the joined queries alias it
                // "ChildID" and the fast query does not. A missing column or a DBNull value throws
                // instead of being skipped.
                int nodeID = Convert.ToInt32(row[idField]);
                int nodeTypeID = Convert.ToInt32(row[Node.cNodeTypeIDColumn]);
                int nodeSubTypeID = Convert.ToInt32(row[Node.cNodeSubTypeIDColumn]);

                // The type and subtype integers are cast to the enums without a range check, so
                // unknown database values pass through as undefined enum values.
                Node newNode = new Node(nodeID, (StructureEnums.NodeTypes)nodeTypeID, (StructureEnums.NodeSubTypes)nodeSubTypeID);
                nodeList.Add(newNode);
            }

            return nodeList;
        }

        /// <summary>
        /// Insert a new node to database.
        /// </summary>
        /// <param name="nodeTypeID">Node type ID</param>
        /// <param name="nodeSubTypeID">Node sub type ID</param>
        /// <param name="label">Label</param>
        /// <returns>New ID or -1 if an error occured</returns>
        public int CreateNewNode(int nodeTypeID, int nodeSubTypeID, string label, bool transaction)
        {
            // The ID is taken before the insert and written explicitly, so the caller gets it back
            // without reading it from the database afterwards.
            int newNodeID = GetNextFreeId(Node.cTableName, true);

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeIDColumn, OleDbType.Integer, newNodeID),
                new OleDatabaseCommandParameter(Node.cNodeTypeIDColumn, OleDbType.Integer, nodeTypeID),
                new OleDatabaseCommandParameter(Node.cNodeSubTypeIDColumn, OleDbType.Integer, nodeSubTypeID),
                new OleDatabaseCommandParameter(Node.cLabelColumn, OleDbType.VarWChar, label),
            };

            // The parameter named after cNodeIDColumn fills the cIDColumn column. Placeholder
            // names and column names are separate. Any affected-row count other than 1 is reported
            // as -1, not as an exception.
            if (ExecuteDBNonQuery($"INSERT INTO {Node.cTableName} ({Node.cIDColumn}, {Node.cNodeTypeIDColumn}, {Node.cNodeSubTypeIDColumn}, {Node.cLabelColumn}) VALUES ([{Node.cNodeIDColumn}:], [{Node.cNodeTypeIDColumn}:], [{Node.cNodeSubTypeIDColumn}:], [{Node.cLabelColumn}:])", parameters, transaction) != 1)
            {
                return -1;
            }

            return newNodeID;
        }

        /// <summary>
        /// Deletes the link between a specific parent node and its children with specified nodeType and nodeSubType
        /// </summary>
        /// <param name="parentNodeID">Parent node id</param>
        /// <param name="childNodeType">Child node type id</param>
        /// <param name="childNodeSubType">Child node sub type id</param>
        public void DeleteNodeLinkByChildNodeType(int parentNodeID, int childNodeType, int childNodeSubType, bool transaction)
        {
            // The default syntax is the joined "DELETE table.* FROM" form. Node is joined twice,
            // as ParentNode and ChildNode, so that the child's type can be tested, but only
            // NodeLink rows are removed and the nodes themselves stay.
            string queryString = $"DELETE {NodeLink.cTableName}.*\n" +
            $"            FROM ({Node.cTableName} AS ParentNode INNER JOIN {NodeLink.cTableName} ON ParentNode.{Node.cIDColumn} = {NodeLink.cTableName}.{NodeLink.cParentIDColumn}) INNER JOIN {Node.cTableName} AS ChildNode ON {NodeLink.cTableName}.{NodeLink.cChildIDColumn} = ChildNode.{Node.cIDColumn}\n" +
            $"            WHERE ChildNode.{Node.cNodeTypeIDColumn}=[{Node.cNodeTypeIDColumn}:] AND ChildNode.{Node.cNodeSubTypeIDColumn}=[{Node.cNodeSubTypeIDColumn}:] AND ParentNode.{Node.cIDColumn}=[ParentNodeID:]";

            // MySQL does not accept the joined DELETE form above, so this branch swaps in DELETE
            // FROM ... USING with the same three filters written as WHERE conditions.
            if (DBMSType == DatabaseTypes.MySQL)
            {
                queryString = $"DELETE FROM {NodeLink.cTableName}\n" +
                $"                USING {Node.cTableName} AS ParentNode, {Node.cTableName} AS ChildNode\n" +
                $"                WHERE ParentNode.{Node.cIDColumn} = {NodeLink.cTableName}.{NodeLink.cParentIDColumn} AND {NodeLink.cTableName}.{NodeLink.cChildIDColumn} = ChildNode.{Node.cIDColumn} AND\n" +
                $"                ChildNode.{Node.cNodeTypeIDColumn}=[{Node.cNodeTypeIDColumn}:] AND ChildNode.{Node.cNodeSubTypeIDColumn}=[{Node.cNodeSubTypeIDColumn}:] AND ParentNode.{Node.cIDColumn}=[ParentNodeID:]";
            }

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeTypeIDColumn, OleDbType.Integer, childNodeType),
                new OleDatabaseCommandParameter(Node.cNodeSubTypeIDColumn, OleDbType.Integer, childNodeSubType),
                new OleDatabaseCommandParameter("ParentNodeID", OleDbType.Integer, parentNodeID)
            };

            // The affected-row count is ignored, so a parent with no matching children finishes
            // silently.
            ExecuteDBNonQuery(queryString, parameters, transaction);
        }

        /// <summary>
        /// Deletes the link between a specific parent node and its children with specified nodeTypeId
        /// </summary>
        /// <param name="parentNodeID">Parent node id</param>
        /// <param name="childNodeType">Child node type id</param>
        public void DeleteNodeLinkByChildNodeType(int parentNodeID, int childNodeType, bool transaction)
        {
            // Same as the overload above, but without the subtype filter, so every link to a child
            // of this type is removed, whatever its subtype.
            string queryString = $"DELETE {NodeLink.cTableName}.*\n" +
                $"            FROM ({Node.cTableName} AS ParentNode INNER JOIN {NodeLink.cTableName} ON ParentNode.{Node.cIDColumn} = {NodeLink.cTableName}.{NodeLink.cParentIDColumn}) INNER JOIN {Node.cTableName} AS ChildNode ON {NodeLink.cTableName}.{NodeLink.cChildIDColumn} = ChildNode.{Node.cIDColumn}\n" +
                $"            WHERE ChildNode.{Node.cNodeTypeIDColumn}=[{Node.cNodeTypeIDColumn}:] AND ParentNode.{Node.cIDColumn}=[ParentNodeID:]";

            // MySQL gets the USING form, as in the overload with a subtype.
            if (DBMSType == DatabaseTypes.MySQL)
            {
                queryString = $"DELETE FROM {NodeLink.cTableName}\n" +
                $"                USING {Node.cTableName} AS ParentNode, {Node.cTableName} AS ChildNode\n" +
                $"                WHERE ParentNode.{Node.cIDColumn} = {NodeLink.cTableName}.{NodeLink.cParentIDColumn} AND {NodeLink.cTableName}.{NodeLink.cChildIDColumn} = ChildNode.{Node.cIDColumn} AND\n" +
                $"                ChildNode.{Node.cNodeTypeIDColumn}=[{Node.cNodeTypeIDColumn}:] AND ParentNode.{Node.cIDColumn}=[ParentNodeID:]";
            }

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeTypeIDColumn, OleDbType.Integer, childNodeType),
                new OleDatabaseCommandParameter("ParentNodeID", OleDbType.Integer, parentNodeID)
            };

            // No rows matched is not treated as an error.
            ExecuteDBNonQuery(queryString, parameters, transaction);
        }

        /// <summary>
        /// Deletes a link between the specified parent node and it's child with childTableNameId.
        /// </summary>
        /// <param name="parentID">Parent id</param>
        /// <param name="childTableNameID">Child table name id</param>
        public void DeleteLinkByChildType(int parentID, int childTableNameID, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cNodeIDColumn, OleDbType.Integer, parentID),
                new OleDatabaseCommandParameter(Link.cChildTableNameIDColumn, OleDbType.Integer, childTableNameID)
            };

            // Removes every general Link row from this parent into the given child table, whatever
            // the child IDs are. The dedicated NodeLink, InformationLink and
            // LanguageDependentInfoLink tables are not touched.
            ExecuteDBNonQuery($"DELETE FROM {Link.cTableName} WHERE {Link.cParentIDColumn}=[{Node.cNodeIDColumn}:] AND {Link.cChildTableNameIDColumn}=[{Link.cChildTableNameIDColumn}:]", parameters, transaction);
        }

        /// <summary>
        /// Inserts a complete information object to database
        /// </summary>
        /// <param name="info">Information object</param>
        /// <returns>Success</returns>
        public bool SaveInformation(Information info, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(Node.cIDColumn, OleDbType.Integer, info.ID),
                new OleDatabaseCommandParameter(Information.cContentColumn, OleDbType.VarWChar, info.Content),
                new OleDatabaseCommandParameter(Information.cNumericContentColumn, OleDbType.Double, info.NumericContent),
                new OleDatabaseCommandParameter(Information.cInformationTypeIDColumn, OleDbType.Integer, info.InformationTypeID),
                new OleDatabaseCommandParameter(Information.cDialDefinedColumn, OleDbType.Integer, info.DialDefined)
            };

            // The Information object's ID goes into the Node.cIDColumn column, so the Information
            // row shares its key with the value the caller put in info.ID.
            string queryString = $"INSERT INTO {Information.cTableName} ({Node.cIDColumn}, {Information.cContentColumn}, {Information.cNumericContentColumn}, " +
                $"{Information.cInformationTypeIDColumn}, {Information.cDialDefinedColumn}) VALUES ([{Node.cIDColumn}:], [{Information.cContentColumn}:], " +
                $"[{Information.cNumericContentColumn}:], [{Information.cInformationTypeIDColumn}:], [{Information.cDialDefinedColumn}:])";
            // Success means exactly one inserted row.
            return ExecuteDBNonQuery(queryString, parameters, transaction) == 1;
        }

        /// <summary>
        /// Unlink all links between parentIDs and childIDs of Information Links
        /// </summary>
        /// <param name="parentIDs">Parents</param>        
        /// <param name="childIDs">Childs</param>        
        public void DeleteLinks(List<int> parentIDs, List<int> childIDs, TableNames childTableNameID, bool transaction)
        {
            // Tries every parent against every child. For example, 2 parents and 3 children give 6
            // existence checks and up to 6 separate DELETE statements.
            foreach (int parentID in parentIDs)
            {
                foreach (int child in childIDs)
                {
                    // The parent table is always passed as Node, and only links found by this
                    // check are deleted. Pairs that aren't linked are skipped without error.
                    if (CheckLinkInDb(parentID, TableNames.Node, child, childTableNameID, transaction))
                    {
                        DeleteLink(parentID, child, childTableNameID, transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Delete a link in a table depending the child table name ID.
        /// </summary>
        /// <param name="parentID">Parent ID</param>
        /// <param name="childID">Child ID</param>
        /// <param name="childTableNameID">Child table name</param>
        public void DeleteLink(int parentID, int childID, TableNames childTableNameID, bool transaction = false)
        {
            string queryString;
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters;
            // Information, LanguageDependentInformation and Node children each have their own link
            // table with only parent and child columns. Every other child table goes into the
            // general Link table.
            switch (childTableNameID)
            {
                case TableNames.Information:
                    // Table and column names are literal strings here instead of the class
                    // constants used elsewhere. [ID:] is bound by the parameter named
                    // Node.cIDColumn.
                    queryString = "DELETE FROM InformationLink WHERE ParentID=[ID:] AND ChildID=[ChildID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter(Node.cIDColumn, OleDbType.Integer, parentID),
                        new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childID)
                    };
                    break;
                case TableNames.LanguageDependentInformation:
                    queryString = "DELETE FROM LanguageDependentInfoLink WHERE ParentID=[ID:] AND ChildID=[ChildID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter(Node.cIDColumn, OleDbType.Integer, parentID),
                        new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childID)
                    };
                    break;
                case TableNames.Node:
                    queryString = "DELETE FROM NodeLink WHERE ParentID=[ID:] AND ChildID=[ChildID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter(Node.cIDColumn, OleDbType.Integer, parentID),
                        new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childID)
                    };
                    break;                
                // The general Link table holds links to many child tables, so the enum value is
                // also matched on ChildTableNameID. Without it, a link with the same IDs pointing
                // into another table would be deleted too.
                default:
                    queryString = "DELETE FROM Link WHERE ParentID=[ID:] AND ChildTableNameID=[ChildTableNameID:] AND ChildID=[ChildID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter(Node.cIDColumn, OleDbType.Integer, parentID),
                        new OleDatabaseCommandParameter("ChildTableNameID", OleDbType.Integer, (int)childTableNameID),
                        new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childID)
                    };
                    break;
            }

            // Unlike the five-argument overload, a missing link is not an error here, because the
            // row count is ignored.
            ExecuteDBNonQuery(queryString, parameters, transaction);
        }
        
        /// <summary>
        /// Removes all subnodes of a node from the database.
        /// </summary>
        /// <param name="parentID">ID of the node</param>
        public void DeleteSubNodes(int parentID, bool transaction)
        {
            string queryString;

            DatabaseTypes dbmsType = DBMSType;
            // Access and SQL Server get the joined DELETE DISTINCTROW form. Every other dialect
            // gets DELETE FROM ... USING.
            if (dbmsType == DatabaseTypes.Access || dbmsType == DatabaseTypes.SQLServer)
            {
                // Deletes the Node rows of the direct children only. The NodeLink rows that
                // pointed to them are not removed by this statement, and grandchildren are not
                // reached.
                queryString = $"DELETE DISTINCTROW {Node.cTableName}.* FROM {NodeLink.cTableName} INNER JOIN {Node.cTableName} ON {NodeLink.cTableName}.{NodeLink.cChildIDColumn} = {Node.cTableName}.{Node.cIDColumn} WHERE {NodeLink.cTableName}.{NodeLink.cParentIDColumn}=[ParentID:]";
            }
            else
            {
                // Same selection as the other branch, written as a USING join for dialects that
                // accept that form.
                queryString = $"DELETE FROM {Node.cTableName} USING {NodeLink.cTableName} WHERE {Node.cTableName}.{Node.cIDColumn} = {NodeLink.cTableName}.{NodeLink.cChildIDColumn} AND {NodeLink.cTableName}.{NodeLink.cParentIDColumn}=[ParentID:]";
            }

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter("ParentID", OleDbType.Integer, parentID)
            };

            ExecuteDBNonQuery(queryString, parameters, transaction);
        }

        /// <summary>
        /// Unlink the childID form parentID.
        /// </summary>
        /// <param name="parentID">ID of the parent object</param>
        /// <param name="parentTable">Table name of the parent child</param>
        /// <param name="childID">ID of the child</param>
        /// <param name="childTable">Table name of the child</param>
        public void DeleteLink(int parentID, TableNames parentTable, int childID, TableNames childTable, bool transaction)
        {
            // Only Node is accepted as the parent table. Any other value throws before any SQL
            // runs.
            if (parentTable != TableNames.Node)
            {
                throw new Exception("Invalid parent table.");
            }

            string query;
            int childTableID = (int)childTable;
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters;
            // Picks the link table the same way as the four-argument DeleteLink, but uses the
            // class's column constants for both the SQL text and the parameter names.
            switch (childTable)
            {
                case TableNames.Information:
                    query = $"DELETE FROM {InformationLink.cTableName} WHERE {InformationLink.cParentIDColumn}=[ParentID:] AND {InformationLink.cChildIDColumn}=[ChildID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter(InformationLink.cParentIDColumn, OleDbType.Integer, parentID),
                        new OleDatabaseCommandParameter(InformationLink.cChildIDColumn, OleDbType.Integer, childID)
                    };
                    break;
                case TableNames.LanguageDependentInformation:
                    query = $"DELETE FROM {LanguageDependentInfoLink.cTableName} WHERE {LanguageDependentInfoLink.cParentIDColumn}=[ParentID:] AND {LanguageDependentInfoLink.cChildIDColumn}=[ChildID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter(LanguageDependentInfoLink.cParentIDColumn, OleDbType.Integer, parentID),
                        new OleDatabaseCommandParameter(LanguageDependentInfoLink.cChildIDColumn, OleDbType.Integer, childID)
                    };
                    break;
                 case TableNames.Node:
                    query = $"DELETE FROM {NodeLink.cTableName} WHERE {NodeLink.cParentIDColumn}=[ParentID:] AND {NodeLink.cChildIDColumn}=[ChildID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter(NodeLink.cParentIDColumn, OleDbType.Integer, parentID),
                        new OleDatabaseCommandParameter(NodeLink.cChildIDColumn, OleDbType.Integer, childID)
                    };
                    break;
                default:
                    // The enum value is matched on ChildTableNameID so that only the link into the
                    // requested child table is removed.
                    query = $"DELETE FROM {Link.cTableName} WHERE {Link.cChildTableNameIDColumn}=[ChildTableNameID:] AND {Link.cParentIDColumn}=[ParentID:] AND {Link.cChildIDColumn}=[ChildID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter(Link.cChildTableNameIDColumn, OleDbType.Integer, childTableID),
                        new OleDatabaseCommandParameter(Link.cParentIDColumn, OleDbType.Integer, parentID),
                        new OleDatabaseCommandParameter(Link.cChildIDColumn, OleDbType.Integer, childID)
                    };
                    break;
            }

            // Exactly one row must be deleted. A link that doesn't exist, or a pair stored more
            // than once, throws an exception with no message, and this throws only after the
            // DELETE has already run.
            if (ExecuteDBNonQuery(query, parameters, transaction) != 1)
            {
                throw new Exception();
            }
        }
        
        /// <summary>
        /// Get the top/parent nodes of a language dependent info.
        /// </summary>
        /// <param name="langDepInfoID">Id of the language dependent info</param>
        /// <returns>Table with all node ids</returns>
        public DataTable GetLangDepInfoTopNodes(int langDepInfoID, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter("LangDepInfoID", OleDbType.Integer, langDepInfoID)
            };

            // Returns the nodes that link to this language-dependent info through
            // LanguageDependentInfoLink. DISTINCT folds a node linked several times, for example
            // under different sort numbers, into one row. The returned DataTable is not disposed
            // here, so the caller owns it.
            return ExecuteDBQuery($"SELECT DISTINCT {Node.cTableName}.{Node.cIDColumn}, {Node.cTableName}.{Node.cNodeTypeIDColumn}, {Node.cTableName}.{Node.cNodeSubTypeIDColumn}\n" +
            $"            FROM LanguageDependentInfo INNER JOIN ({LanguageDependentInfoLink.cTableName} INNER JOIN {Node.cTableName} ON {LanguageDependentInfoLink.cTableName}.{LanguageDependentInfoLink.cParentIDColumn} = {Node.cTableName}.{Node.cIDColumn}) ON LanguageDependentInfo.ID = {LanguageDependentInfoLink.cTableName}.{LanguageDependentInfoLink.cChildIDColumn}\n" +
            $"            WHERE LanguageDependentInfo.ID=[LangDepInfoID:]", parameters, transaction);
        }

        /// <summary>
        /// Get the top/parent nodes of a language dependent info.
        /// </summary>
        /// <param name="langDepInfoID">Id of the language dependent info</param>
        /// <param name="sortNo">Sort no of the language dependent info</param>
        /// <returns>Table with all node ids</returns>
        public DataTable GetLangDepInfoTopNodes(int langDepInfoID, int sortNo, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter("LangDepInfoID", OleDbType.Integer, langDepInfoID),
                new OleDatabaseCommandParameter("SortNo", OleDbType.Integer, sortNo)
            };

            // Same lookup as the overload above, but only link rows with the given sort number
            // count, so a node reached only through other sort numbers is left out.
            return ExecuteDBQuery($"SELECT DISTINCT {Node.cTableName}.{Node.cIDColumn}, {Node.cTableName}.{Node.cNodeTypeIDColumn}, {Node.cTableName}.{Node.cNodeSubTypeIDColumn}\n" +
            $"            FROM LanguageDependentInfo INNER JOIN ({LanguageDependentInfoLink.cTableName} INNER JOIN {Node.cTableName} ON {LanguageDependentInfoLink.cTableName}.{LanguageDependentInfoLink.cParentIDColumn} = {Node.cTableName}.{Node.cIDColumn}) ON LanguageDependentInfo.ID = {LanguageDependentInfoLink.cTableName}.{LanguageDependentInfoLink.cChildIDColumn}\n" +
            $"            WHERE LanguageDependentInfo.ID=[LangDepInfoID:] AND {LanguageDependentInfoLink.cTableName}.{LanguageDependentInfoLink.cSortNoColumn}=[SortNo:]", parameters, transaction);
        }
        
        /// <summary>
        /// Logs an logging event
        /// </summary>
        /// <param name="logEvent">The event type</param>
        /// <param name="toolVersion">The version of the appliaction setting the event</param>
        /// <param name="manufacturer">The dial id of the manaufacturer</param>
        /// <param name="description">The event description</param>
        public void AddLoggingInformation(StructureEnums.LoggingEvent logEvent, string toolVersion, string manufacturer, string description, bool transaction)
        {
            // The timestamp is taken in UTC at the moment of the call, not supplied by the caller.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter(_Logging.cTimeStampColumn, OleDbType.Date, DateTime.UtcNow),
                new OleDatabaseCommandParameter(_Logging.cActionColumn, OleDbType.Integer, (int)logEvent),
                new OleDatabaseCommandParameter(_Logging.cToolVersionColumn, OleDbType.VarWChar, toolVersion),
                new OleDatabaseCommandParameter(_Logging.cManufacturerColumn, OleDbType.VarWChar, manufacturer),
                new OleDatabaseCommandParameter(_Logging.cDescriptionColumn, OleDbType.VarWChar, description)
            };

            // The column names are bracketed in the column list, and the same names are used as
            // placeholder names. Any result other than one inserted row throws instead of
            // returning a status.
            if (ExecuteDBNonQuery($"INSERT INTO {_Logging.cTableName} ([{_Logging.cTimeStampColumn}], [{_Logging.cActionColumn}], [{_Logging.cToolVersionColumn}], [{_Logging.cManufacturerColumn}], [{_Logging.cDescriptionColumn}]) " +
                $"VALUES ([{_Logging.cTimeStampColumn}:], [{_Logging.cActionColumn}:], [{_Logging.cToolVersionColumn}:], [{_Logging.cManufacturerColumn}:], [{_Logging.cDescriptionColumn}:])", parameters, transaction) != 1)
            {
                throw new Exception("Adding log entry failed");
            }
        }
    }
}
