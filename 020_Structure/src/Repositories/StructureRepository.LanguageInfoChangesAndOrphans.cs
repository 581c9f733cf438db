/*
 * Part of StructureRepository: reads a node's parents and the ids of regionalized articles, and
 * repoints a node's language-dependent-info link to a shared text row. It also finds and deletes
 * rows that no Link row refers to, and checks FileContent for reduced images. Every query goes
 * through ExecuteDBQuery or ExecuteDBNonQuery with the caller's transaction flag.
 * ChangeLanguageDependentInfo chains DeleteLdiLink and GetLdiByContent, then calls
 * CreateLangDepLink, preceded by CreateLangDepInfo only when no matching row exists. DeleteOrphans
 * takes id lists from GetOrphans and deletes them in batches.
 */
using Dial.Data.OleDatabases;

using StructureEnums;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Structure.Repositories
{
    internal partial class StructureRepository : DataRepository
    {
        /// <summary>
        /// With both caches enabled, the answer comes from a dictionary keyed child id, then node
        /// type, then subtype; a miss at any level returns an empty list without touching the
        /// database.
        /// </summary>
        public List<Node> GetParentNodes(int childNodeId, int nodeType, int nodeSubType, bool transaction)
        {
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();

            if (storage.UseCatalogueCache && storage.UseNodeCache)
            {
                if (GetParentNodes(transaction).TryGetValue(childNodeId, out Dictionary<int, Dictionary<int, List<Node>>> nodesByType)
                    && nodesByType.TryGetValue(nodeType, out Dictionary<int, List<Node>> nodesBySubType)
                    && nodesBySubType.TryGetValue(nodeSubType, out List<Node> cachedNodes))
                {
                    return cachedNodes;
                }

                return new List<Node>();
            }

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("id", OleDbType.Integer, childNodeId),
                new OleDatabaseCommandParameter("nodeType", OleDbType.Integer, nodeType),
                new OleDatabaseCommandParameter("nodeSubType", OleDbType.Integer, nodeSubType)
            };

            // In the query, a negative type or subtype turns off that filter, parents with ids of
            // 10 or lower are excluded, and rows come back in link SortNo order.
            using (DataTable table = ExecuteDBQuery("SELECT l.ParentID, l.ChildID, n.NodeTypeID, n.NodeSubTypeID" +
                " FROM NodeLink as l INNER JOIN Node as n ON l.ParentID = n.ID" +
                " WHERE l.ChildID = [id:]" +
                " AND \t([nodeType:] < 0 OR n.NodeTypeID = [nodeType:])" +
                " AND \t([nodeSubType:] < 0 OR n.NodeSubTypeID = [nodeSubType:])" +
                " AND    l.ParentID > 10" +
                " ORDER BY l.SortNo;", parameters, transaction))
            {
                return (from DataRow row in table.Rows
                        let id = Convert.ToInt32(row["ParentID"])
                        let typeId = Convert.ToInt32(row["NodeTypeID"])
                        let subTypeId = Convert.ToInt32(row["NodeSubTypeID"])
                        let type = (NodeTypes)typeId
                        let subType = (NodeSubTypes)subTypeId
                        select new Node(id, type, subType)).ToList();
            }
        }

        /// <summary>
        /// This is an iterator: the query runs on the first MoveNext, not at the call, and the
        /// table is disposed when enumeration ends or the enumerator is disposed. It yields type 0,
        /// subtype 0 nodes that are parents of a type 33, subtype 0 node.
        /// </summary>
        public IEnumerable<int> GetAllRegionalizedArticleNodeIds(bool transaction)
        {
            using (DataTable table = ExecuteDBQuery("SELECT ArticleNode.ID" +
                "\n            FROM Node AS ArticleNode INNER JOIN (Node AS RegionNode INNER JOIN NodeLink ON RegionNode.ID = NodeLink.ChildID) ON" +
                "\n            ArticleNode.ID = NodeLink.ParentID" +
                "\n            WHERE (((ArticleNode.NodeTypeID)=0) AND ((ArticleNode.NodeSubTypeID)=0) AND" +
                "\n            ((RegionNode.NodeTypeID)=33) AND ((RegionNode.NodeSubTypeID)=0))", null, transaction))
            {
                foreach (DataRow row in table.Rows)
                {
                    yield return Convert.ToInt32(row[0]);
                }
            }
        }

        /// <summary>
        /// Drops the parent's link to currentLdiId, leaving that info row in place. It then links
        /// the parent to a language-0 row of the same type and content, creating one under the next
        /// free id only if none exists. Example: if row 57 already holds newValue, the parent is
        /// linked to 57 and 57 is returned.
        /// </summary>
        public int ChangeLanguageDependentInfo(int parentId, int currentLdiId, string newValue, int ldiInfoType, bool useTransaction)
        {
            DeleteLdiLink(parentId, currentLdiId, useTransaction);

            using (DataTable existing = GetLdiByContent(ldiInfoType, newValue, useTransaction))
            {
                if (!(existing.Rows.Count > 0))
                {
                    int newLdiId = GetNextFreeId("LanguageDependentInfo", useTransaction);
                    CreateLangDepInfo(newLdiId, ldiInfoType, newValue, useTransaction);
                    CreateLangDepLink(parentId, newLdiId, useTransaction);
                    return newLdiId;
                }

                // With several matching rows, the first row returned is reused.
                int existingLdiId = Convert.ToInt32(existing.Rows[0]["ID"]);
                CreateLangDepLink(parentId, existingLdiId, useTransaction);
                return existingLdiId;
            }
        }

        /// <summary>
        /// Removes only the single link for this parent and child pair.
        /// </summary>
        private void DeleteLdiLink(int articleNodeId, int langDepInfoId, bool useTransaction)
        {
            string sql = "DELETE FROM LanguageDependentInfoLink WHERE ParentID = [ArticleNodeId:] AND ChildID = [LangDepId:];";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, articleNodeId),
                new OleDatabaseCommandParameter("LangDepId", OleDbType.Integer, langDepInfoId)
            };

            ExecuteDBNonQuery(sql, parameters, useTransaction);
        }

        private DataTable GetLdiByContent(int type, string text, bool useTransaction)
        {
            // Matches the content exactly and only for language 0; the caller disposes the
            // returned table.
            string sql = "SELECT ID FROM LanguageDependentInfo WHERE LanguageID = 0 AND LanguageDependentInfoTypeID = [TypeId:] AND Content = [LangDepText:];";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("TypeId", OleDbType.Integer, type),
                new OleDatabaseCommandParameter("LangDepText", OleDbType.VarWChar, text)
            };

            return ExecuteDBQuery(sql, parameters, useTransaction);
        }

        /// <summary>
        /// Inserts with LanguageID 0, DialDefined 1 and SortNo 0; the id must not yet be taken,
        /// which ChangeLanguageDependentInfo ensures through GetNextFreeId.
        /// </summary>
        private void CreateLangDepInfo(int id, int type, string text, bool useTransaction)
        {
            string sql = "INSERT INTO LanguageDependentInfo (   ID, LanguageID, DialDefined, SortNo, LanguageDependentInfoTypeID, Content)" +
                " VALUES (   [LdiId:], 0, 1, 0, [TypeId:], [LangDepText:]);";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("LdiId", OleDbType.Integer, id),
                new OleDatabaseCommandParameter("TypeId", OleDbType.Integer, type),
                new OleDatabaseCommandParameter("LangDepText", OleDbType.VarWChar, text)
            };

            ExecuteDBNonQuery(sql, parameters, useTransaction);
        }

        private void CreateLangDepLink(int articleNodeId, int langDepId, bool useTransaction)
        {
            string sql = "INSERT INTO LanguageDependentInfoLink (   ParentID, ChildID, SortNo) VALUES (   [ArticleNodeId:], [LangDepId:], 0);";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, articleNodeId),
                new OleDatabaseCommandParameter("LangDepId", OleDbType.Integer, langDepId)
            };

            ExecuteDBNonQuery(sql, parameters, useTransaction);
        }

        private void DeleteOrphans(bool transaction)
        {
            // Keys are the ChildTableNameID values that Link uses for each table, and GetOrphans
            // matches on them.
            Dictionary<int, string> orphanTables = new Dictionary<int, string>
            {
                [9] = "PhotometryData",
                [12] = "LampData",
                [13] = "Geometry",
                [14] = "GeometryModification",
                [16] = "MountingInformation",
                [18] = "GeometryHeightLightEmittingObject"
            };

            int batchSize = 500;

            foreach (KeyValuePair<int, string> orphanTable in orphanTables)
            {
                List<int> orphanIds = GetOrphans(orphanTable.Key, orphanTable.Value, transaction);
                if (orphanIds.Count == 0)
                {
                    continue;
                }

                // Ceiling division: 1201 orphans give (1201 + 499) / 500 = 3 batches of 500, 500
                // and 201 ids.
                int batchCount = (orphanIds.Count + batchSize - 1) / batchSize;
                for (int batch = 0; batch < batchCount; batch++)
                {
                    // With a transaction, the open one is ended before each batch and a new one
                    // begun after it, so every batch delete runs between two transactions.
                    if (transaction)
                    {
                        _dbi.EndTransaction();
                    }

                    IEnumerable<int> batchIds = orphanIds.Skip(batch * batchSize).Take(batchSize);
                    // Ids are ints, so joining them into the IN list needs no quoting.
                    ExecuteDBNonQuery($"DELETE FROM {orphanTable.Value} WHERE ID IN ({string.Join(",", batchIds)});", null, transaction);

                    if (transaction)
                    {
                        _dbi.BeginTransaction();
                    }
                }
            }
        }

        public bool AreReducedImagesAvailable()
        {
            // One row is read only to learn the column names; an empty table still reports its
            // columns.
            using (DataTable table = ExecuteDBQuery("SELECT TOP 1 * FROM FileContent", null, false))
            {
                if (table.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToList().Contains("ReducedImageFileContent"))
                {
                    // Runs only when the column exists; the result is true only if a category-1
                    // row has a non-null value there.
                    using (DataTable reducedImages = ExecuteDBQuery("SELECT Top 1 ReducedImageFileContent FROM FileContent WHERE FileCategory = 1", null, false))
                    {
                        if (reducedImages.Rows.Count > 0 && reducedImages.Rows[0][0] != DBNull.Value)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public List<int> GetOrphans(int tableId, string tableName, bool transaction)
        {
            // The name is concatenated into SQL, so null, empty, or names with anything other than
            // letters, digits and underscores return an empty list without querying.
            if (string.IsNullOrEmpty(tableName) || !tableName.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
            {
                return new List<int>();
            }

            HashSet<int> linkedIds = new HashSet<int>();
            using (DataTable links = ExecuteDBQuery($"SELECT DISTINCT ChildID FROM Link WHERE ChildTableNameID = {tableId};", null, transaction))
            {
                foreach (DataRow row in links.Rows)
                {
                    int childId = Convert.ToInt32(row[0]);
                    linkedIds.Add(childId);
                }
            }

            // Example: Link lists children 1 and 2 for this table id and the table holds ids 1, 2
            // and 3, so the result is [3]. The order of the list comes from a HashSet and is not
            // defined.
            HashSet<int> orphanIds = new HashSet<int>();
            using (DataTable entries = ExecuteDBQuery("SELECT DISTINCT ID FROM " + tableName + ";", null, transaction))
            {
                foreach (DataRow row in entries.Rows)
                {
                    int id = Convert.ToInt32(row[0]);
                    if (!linkedIds.Contains(id))
                    {
                        orphanIds.Add(id);
                    }
                }
            }

            return orphanIds.ToList();
        }

        public sealed record LinkDto
        {
            public int ParentId { get; set; }

            public int ChildTableNameId { get; set; }

            public int ChildId { get; set; }

            public int SortNo { get; set; }
        }

        private class LdiLinkInfos
        {
            public int ChildId { get; set; }

            public string TypeName { get; set; }
        }

        private class LangDepInfoPlain
        {
            public int ID { get; set; }

            public int LanguageId { get; set; }

            public int DialDefined { get; set; }

            public string Content { get; set; }

            public int TypeID { get; set; }

            public int SortNo { get; set; }

            public string TypeName { get; set; }
        }
    }
}
