/*
 * Removes nodes that no NodeLink row points to, together with their link rows, and reads, caches
 * and stores language dependent information for nodes. The cleanup repeats a find-then-delete pass
 * until no unlinked node is left. Large ID lists go through DeleteBatch in chunks of at most 1000,
 * and the transaction can be closed and reopened between steps. Node type lookups and language
 * dependent information reads check the shared RepositoryStorage flags and ObjectCache first, fall
 * back to direct queries and store what they load. Language dependent information is stored as one
 * row per ID and language, so readers group rows by ID and move other languages into Translations.
 */
using Dial.Data.OleDatabases;
using Dial.PhotometrySuite.Charts.EventArgs;
using StructureEnums;
using StructureEnums.Search;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Globalization;

namespace Structure.Repositories {
    /// <summary>
    /// Repository for Structure Tree based DB content
    /// </summary>
    internal partial class StructureRepository : DataRepository {

        /// <summary>
        /// Returns the NodeTypeID of a node, or -1 if the node is unknown. The cache route and the
        /// query route give the same result for an existing node.
        /// </summary>
        public int GetNodeTypeId(int nodeId, bool transaction) {
            var repositoryStorage = Locator.Resolve<RepositoryStorage>();
            int tmpId = -1;

            // The cached route is taken only when both the catalogue cache and the node cache are
            // switched on. Otherwise the Node table is queried directly.
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache) {
                // Check if we already have this information in the cache
                if (!GetNodeTypeIds(transaction).TryGetValue(nodeId, out var nodeType)) {
                    return -1;
                }

                // With the cache on, a node missing from the map gives -1 without touching the
                // database, even if the row exists.
                return nodeType.nodeTypeId;
            } else {
                // Not used cached data
                var query = "SELECT Node.ID, Node.NodeTypeID FROM Node WHERE Node.ID=[NodeID:]";
                var well = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("NodeID", OleDbType.Integer, nodeId)
                };
                // The query filters on the primary key, so at most one row is expected. Only the
                // first row is read, and an empty result leaves tmpId at -1.
                using var table = ExecuteDBQuery(query, well, transaction);
                if (table.Rows.Count > 0) {
                    tmpId = Convert.ToInt32(table.Rows[0]["NodeTypeID"]);
                }

                return tmpId;
            }
        }

        /// <summary>
        /// Same two routes as GetNodeTypeId, but reads NodeSubTypeID from the cached entry or from
        /// the Node row. A missing node gives -1.
        /// </summary>
        public int GetNodeSubTypeId(int nodeId, bool transaction) {
            var repositoryStorage = Locator.Resolve<RepositoryStorage>();
            int tmpId = -1;

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache) {
                // Check if we already have this information in the cache
                if (!GetNodeTypeIds(transaction).TryGetValue(nodeId, out var nodeType)) {
                    return -1;
                }

                return nodeType.nodeSubTypeId;
            } else {
                // Not used cached data
                string query = "SELECT Node.ID, Node.NodeSubTypeID FROM Node WHERE Node.ID=[NodeID:]";
                var well = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("NodeID", OleDbType.Integer, nodeId)
                };
                using var table = ExecuteDBQuery(query, well, transaction);
                if (table.Rows.Count > 0) {
                    tmpId = Convert.ToInt32(table.Rows[0]["NodeSubTypeID"]);
                }

                return tmpId;
            }
        }

        /// <summary>
        /// Deletes every node that has no incoming NodeLink, repeating until none is left, then
        /// removes unlinked Article rows and orphans. Returns the number of nodes deleted by the
        /// loop. When transaction is true, the transaction is closed and reopened after each step,
        /// so each step runs in a transaction of its own.
        /// </summary>
        public int CleanUpDatabase(bool transaction) {
            int nodesAffected = 0;

            bool abort = false;
            // Deleting a node removes the NodeLink rows where it is the parent, which can leave
            // its children unlinked for the next pass. Example: with a chain A→B→C where A has no
            // parent, pass one deletes A, pass two B, pass three C, and pass four finds nothing
            // and ends the loop with nodesAffected = 3.
            while (!abort) {
                var info = CheckUnusedNodes(null, transaction);
                if (transaction) {
                    _dbi.EndTransaction();
                    _dbi.BeginTransaction();
                }

                // CheckUnusedNodes stores the list of unlinked node IDs in AdditionalInfo. An
                // empty list is what stops the loop.
                var unused = info.AdditionalInfo as List<int>;
                if (unused.Count == 0) {
                    abort = true;
                } else {
                    nodesAffected += unused.Count;

                    // Rows in NodeLink, InformationLink, LanguageDependentInfoLink and Link whose
                    // ParentID is one of the unused nodes are removed before the Node rows. This
                    // way no link row is left naming a deleted parent.
                    DeleteAllNodeLinks(unused, transaction);
                    if (transaction) {
                        _dbi.EndTransaction();
                        _dbi.BeginTransaction();
                    }

                    DeleteAllInfoLinks(unused, transaction);
                    if (transaction) {
                        _dbi.EndTransaction();
                        _dbi.BeginTransaction();
                    }

                    DeleteAllLangDepInfoLinks(unused, transaction);
                    if (transaction) {
                        _dbi.EndTransaction();
                        _dbi.BeginTransaction();
                    }

                    DeleteLinks(unused, transaction);
                    if (transaction) {
                        _dbi.EndTransaction();
                        _dbi.BeginTransaction();
                    }

                    // The node rows themselves go last. Each list is passed through DeleteBatch,
                    // so more than 1000 IDs are split over several statements.
                    DeleteNodes(unused, transaction);
                    if (transaction) {
                        _dbi.EndTransaction();
                        _dbi.BeginTransaction();
                    }
                }
                if (transaction) {
                    _dbi.EndTransaction();
                    _dbi.BeginTransaction();
                }
            }

            // cleanup artilce infos where no link for the article exists
            CleanUpArticleInfos(transaction);
            // Article cleanup has to run after the loop, because the loop's DeleteLinks removes
            // the Link rows that kept articles alive.
            if (transaction) {
                _dbi.EndTransaction();
                _dbi.BeginTransaction();
            }

            // Orphan removal runs last, after all node and article deletions have been done.
            DeleteOrphans(transaction);

            return nodesAffected;
        }

        /// <summary>
        /// Deletes every Article row that no Link row names as its child with the Article table ID,
        /// and returns the number of rows deleted.
        /// </summary>
        public int CleanUpArticleInfos(bool transaction) {
            // The table condition sits in the ON clause. A Link row with the same ChildID but
            // another ChildTableNameID therefore does not keep an article alive.
            var selectStatements = $@"SELECT Article.ID
            FROM Article LEFT JOIN Link ON (Article.ID = Link.ChildID AND Link.ChildTableNameID={(int)TableNames.Article})
            WHERE Link.ChildID Is Null";

            var deleteStatement = $"DELETE * FROM Article WHERE Article.ID in (" + selectStatements + ")";
            return ExecuteDBNonQuery(deleteStatement, null, transaction);
        }
        /// <summary>
        /// Check unused nodes
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="transaction"></param>
        public CheckInfo CheckUnusedNodes(BackgroundWorker worker, bool transaction) {
            // Result is true only when no unused node is found. AdditionalInfo holds the IDs of
            // all nodes that have no NodeLink row naming them as child.
            CheckInfo info = new CheckInfo();
            // With a closed connection the returned info has no list attached and Result keeps its
            // default.
            if (_dbi.State != ConnectionState.Open)
            {
                // Database has changed. Abort search here.
                return info;
            }
            // The LEFT JOIN keeps nodes without a matching NodeLink, which the IS NULL test then
            // selects. Node IDs up to 10 are excluded, so they are never reported even without a
            // parent link.
            using (var cursor = ExecuteDBQuery("SELECT Node.ID FROM Node LEFT JOIN NodeLink ON NodeLink.ChildID = Node.ID WHERE NodeLink.ChildID IS NULL AND Node.ID > 10", null, transaction))
            {
                var count = cursor.Rows.Count;

                List<int> unused = new List<int>(count);
                info.AdditionalInfo = unused;
                info.Result = count == 0;

                if (count <= 0) {
                    return info;
                }

                // Each selected ID is converted to int and appended. The list was sized to the row
                // count up front.
                unused.AddRange(cursor.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["ID"])));
                return info;
            }
        }

        /// <summary>
        /// Removes a single Node row by ID. Its link rows are left untouched.
        /// </summary>
        public void DeleteNode(int nodeId, bool transaction) {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new("ID", OleDbType.Integer, nodeId)
            };
            var query = "DELETE FROM Node WHERE ID=[ID:]";
            ExecuteDBNonQuery(query, parameters, transaction);
        }

        /// <summary>
        /// Batch form of DeleteNode. An empty list issues no statement.
        /// </summary>
        public void DeleteNodes(List<int> nodeIds, bool transaction) {
            DeleteBatch("DELETE FROM Node WHERE ID IN ({0})", nodeIds, transaction);
        }

        /// <summary>
        /// Removes the NodeLink rows in which the given node is the parent, so its children lose
        /// that link but the child nodes stay.
        /// </summary>
        public void DeleteAllNodeLinks(int parentId, bool transaction) {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new("ID", OleDbType.Integer, parentId)
            };
            var query = "DELETE FROM NodeLink WHERE ParentID=[ID:]";
            ExecuteDBNonQuery(query, parameters, transaction);
        }
        /// <summary>
        /// Batch form over parent IDs, chunked by DeleteBatch.
        /// </summary>
        public void DeleteAllNodeLinks(List<int> parentIds, bool transaction) {
            DeleteBatch("DELETE FROM NodeLink WHERE ParentID IN ({0})", parentIds, transaction);
        }

        /// <summary>
        /// Removes Link rows by ParentID. These are the links from a node to other tables such as
        /// Article.
        /// </summary>
        public void DeleteLinks(int parentId, bool transaction) {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new("ID", OleDbType.Integer, parentId)
            };
            var query = "DELETE FROM Link WHERE ParentID=[ID:]";
            ExecuteDBNonQuery(query, parameters, transaction);
        }
        public void DeleteLinks(List<int> parentIds, bool transaction) {
            DeleteBatch("DELETE FROM Link WHERE ParentID IN ({0})", parentIds, transaction);
        }

        /// <summary>
        /// Deletes all links for information of the given node
        /// </summary>
        /// <param name="nodeId">Identifier of the given node</param>
        public void DeleteAllInfoLinks(int nodeId, bool transaction) {
            // Both InformationLink variants match on ParentID, the node that owns the information.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeId));
            var query = "DELETE FROM InformationLink WHERE ParentID=[NodeID:]";
            ExecuteDBNonQuery(query, parameters, transaction);
        }

        public void DeleteAllInfoLinks(List<int> nodeIds, bool transaction) {
            DeleteBatch("DELETE FROM InformationLink WHERE ParentID IN ({0})", nodeIds, transaction);
        }

        /// <summary>
        /// Removes the links from a node to its language dependent information. The
        /// LanguageDependentInfo rows themselves stay.
        /// </summary>
        public void DeleteAllLangDepInfoLinks(int nodeId, bool transaction) {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeId));
            var query = "DELETE FROM LanguageDependentInfoLink WHERE ParentID=[NodeID:]";
            ExecuteDBNonQuery(query, parameters, transaction);
        }
        public void DeleteAllLangDepInfoLinks(List<int> nodeIds, bool transaction) {
            DeleteBatch("DELETE FROM LanguageDependentInfoLink WHERE ParentID IN ({0})", nodeIds, transaction);
        }

        /// <summary>
        /// Unlike DeleteAllNodeLinks, this matches on ChildID. It cuts the node off from all its
        /// parents, which makes it a candidate for CheckUnusedNodes.
        /// </summary>
        public void DeleteNodeLinks(int childId, bool transaction) {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childId));
            var query = "DELETE FROM NodeLink WHERE ChildID=[ChildID:]";
            ExecuteDBNonQuery(query, parameters, transaction);
        }

        /// <summary>
        /// Keeps only the NodeLink rows from the listed parents to the child and deletes the rest.
        /// </summary>
        public void DeleteNodeLinksExceptFor(int childId, List<int> parentIds, bool transaction) {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childId));
            // Aggregate without a seed throws on an empty list, so parentIds must contain at least
            // one ID. Each ID is bound as a parameter of its own in the IN list.
            for (int i = 0; i < parentIds.Count; i++)
                parameters.Add(new OleDatabaseCommandParameter("ParentID" + i, OleDbType.Integer, parentIds[i]));
            // Example: parentIds [5, 9] gives the list "[ParentID0:],[ParentID1:]", which is bound
            // to 5 and 9.
            var parentIdList = parentIds.Select((x, i) => "[ParentID" + i + ":]").Aggregate((cur, next) => cur + "," + next);
            var query = "DELETE FROM NodeLink WHERE ChildID=[ChildID:] AND ParentID NOT IN (" + parentIdList + ")";
            ExecuteDBNonQuery(query, parameters, transaction);
        }

        /// <summary>
        /// Fills the single {0} placeholder of the template with a comma-separated list of up to
        /// 1000 IDs and runs one statement per chunk. Example: 2500 IDs give chunks of 1000, 1000
        /// and 500.
        /// </summary>
        internal void DeleteBatch(string sqlQueryTemplate, List<int> ids, bool transaction) {
            // An empty list would produce an IN () clause, so nothing is executed.
            if (ids.Count == 0) {
                return;
            }

            // max SQL query text: 65536 (64 KB) -> 5 char per id (approx. 1 for comma separator; 4 for ID) -> 13107 IDs per query
            // however, we might query for more tables. 1000 should be safe and still work :-;
            for (int i = 0; i <= ids.Count / 1000; ++i) {
                // Skip and Take select the i-th block of 1000, and each ID is formatted with the
                // invariant culture.
                var idString = string.Join(",", ids
                    .Skip(i * 1000)
                    .Take(1000)
                    // enforce culture for WHERE IN numbers seperated by ,
                    .Select(x => x.ToString(CultureInfo.InvariantCulture)));

                // The loop bound uses <=, so when the count is an exact multiple of 1000 the final
                // pass finds no IDs. Example: 2000 IDs make the third pass empty, and it returns
                // here.
                if (string.IsNullOrWhiteSpace(idString)) {
                    return;
                }

                var query = string.Format(CultureInfo.InvariantCulture, sqlQueryTemplate, idString);
                ExecuteDBNonQuery(query, null, transaction);
            }


        }

        /// <summary>
        /// Loads the whole LanguageDependentInfo table into a map from ID to all rows with that ID,
        /// one per language. When both the catalogue cache and the LDI cache are on, the map is
        /// read from or stored under the "ldis" key.
        /// </summary>
        private Dictionary<int, List<LanguageDependentInformation>> GetLanguageDependentInformationList(bool useTransaction) {
            var repositoryStorage = Locator.Resolve<RepositoryStorage>();


            // A cache hit increments ObjectCacheStats[0] and returns the stored map without
            // querying.
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLdiCache && repositoryStorage.ObjectCache.TryGetItem("ldis", out object infosCache)) {
                var infos = (Dictionary<int, List<LanguageDependentInformation>>)infosCache;
                repositoryStorage.ObjectCacheStats[0]++;
                return infos;
            }

            var cacheObject = new Dictionary<int, List<LanguageDependentInformation>>();

            using var table = ExecuteDBQuery("SELECT * FROM LanguageDependentInfo", null, useTransaction);

            foreach (DataRow row in table.Rows) {
                int id = Convert.ToInt32(row["ID"]);
                int langId = Convert.ToInt32(row["LanguageID"]);
                int dialDefined = Convert.ToInt32(row["DialDefined"]);
                int infoTypeId = Convert.ToInt32(row["LanguageDependentInfoTypeID"]);
                // Content is trimmed on load, so cached content never keeps leading or trailing
                // whitespace.
                var content = ((string)row["Content"]).Trim();
                var typeName = row["TypeName"].ToString();


                var ldi = new LanguageDependentInformation {
                    ID = id,
                    Content = content,
                    InformationTypeID = infoTypeId,
                    DialDefined = dialDefined,
                    LangID = langId,
                    TypeName = typeName
                };

                // Rows sharing an ID are collected into the same list in the order the table
                // returned them.
                if (!cacheObject.TryGetValue(id, out var linkInfos)) {
                    linkInfos = cacheObject[id] = new List<LanguageDependentInformation>();
                }
                linkInfos.Add(ldi);
            }

            // A freshly loaded map is cached only under the same flags that allow reading it, and
            // the store is counted in ObjectCacheStats[1].
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLdiCache) {
                repositoryStorage.ObjectCache.Add("ldis", cacheObject);
                repositoryStorage.ObjectCacheStats[1]++;
            }

            return cacheObject;
        }
        /// <summary>
        /// Builds a map from parent node ID to the language dependent information IDs and TypeNames
        /// linked to it, cached under "ldi_links" with the same flags and counters as the
        /// information map.
        /// </summary>
        private Dictionary<int, List<LdiLinkInfos>> GetLanguageDependentInformationLinks(bool useTransaction) {
            var repositoryStorage = Locator.Resolve<RepositoryStorage>();


            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLdiCache && repositoryStorage.ObjectCache.TryGetItem("ldi_links", out object linksCache)) {
                var infos = (Dictionary<int, List<LdiLinkInfos>>)linksCache;
                repositoryStorage.ObjectCacheStats[0]++;
                return infos;
            }

            var cacheObject = new Dictionary<int, List<LdiLinkInfos>>();

            var query = @"SELECT * FROM LanguageDependentInfoLink;";
            using var table = ExecuteDBQuery(query, null, useTransaction);
            foreach (DataRow row in table.Rows) {

                // Link rows with a NULL ChildID or ParentID are skipped, so they never appear in
                // the map.
                var childIdValue = row["ChildID"];
                if (childIdValue is DBNull) {
                    continue;
                }

                var parentIdValue = row["ParentID"];
                if (parentIdValue is DBNull) {
                    continue;
                }

                int childId = Convert.ToInt32(childIdValue);
                int parentId = Convert.ToInt32(parentIdValue);
                var typeName = row["TypeName"].ToString();


                // One parent can have several links, each kept as its own entry in the parent's
                // list.
                if (!cacheObject.TryGetValue(parentId, out var infos)) {
                    infos = cacheObject[parentId] = new List<LdiLinkInfos>();
                }

                infos.Add(new LdiLinkInfos {
                    ChildId = childId,
                    TypeName = typeName
                });

            }

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLdiCache) {
                repositoryStorage.ObjectCache.Add("ldi_links", cacheObject);
                repositoryStorage.ObjectCacheStats[1]++;
            }

            return cacheObject;
        }
        /// <summary>
        /// Builds a node's language dependent information from the two full-table maps instead of a
        /// per-node query. A node ID of 0 or less, or a node without links, gives an empty list.
        /// </summary>
        List<LanguageDependentInformation> GetLanguageDependentInformationListUsingCache(int nodeId, int langId, bool useTransaction) {
            if (nodeId <= 0) {
                return new List<LanguageDependentInformation>();
            }

            var ldis = GetLanguageDependentInformationList(useTransaction);
            var tmp = new List<LanguageDependentInformation>();
            // Only links of this node are walked. A link to an ID missing from the information
            // map, or one with no rows, is skipped.
            if (!GetLanguageDependentInformationLinks(useTransaction).TryGetValue(nodeId, out var links)) {
                return tmp;
            }

            foreach (var link in links) {
                if (!ldis.TryGetValue(link.ChildId, out var infos) || infos.Count == 0) {
                    continue;
                }

                // The row in the requested language supplies the fields, and the first row of that
                // ID is the fallback when none matches.
                var langInfo = infos.FirstOrDefault(e => e.LangID == langId);
                var firstLangInfo = infos[0]; // there should be exactly one language-independent LDI
                // LangID is always the requested language, and Translations holds the content of
                // every other language of the same ID. Example: ID 7 with rows lang 1 "A" and lang
                // 2 "B", requested lang 2, gives Content "B" and Translations {1: "A"}. Requested
                // lang 3 takes the remaining fields from the lang 1 row, leaves Content unset and
                // gives Translations {1: "A", 2: "B"}.
                var ldi = new LanguageDependentInformation {
                    ID = (langInfo ?? firstLangInfo).ID,
                    InformationTypeID = (langInfo ?? firstLangInfo).InformationTypeID,
                    DialDefined = (langInfo ?? firstLangInfo).DialDefined,
                    LangID = langId,
                    TypeName = link.TypeName,
                    Translations = infos.Where(x => x.LangID != langId)
                                        .ToDictionary(x => x.LangID, x => x.Content)
                };

                if (langInfo != null) {
                    ldi.Content = langInfo.Content;
                }

                tmp.Add(ldi);
            }

            return tmp;
        }
        /// <summary>
        /// Picks one of three routes: the full LDI cache, a per-node cached list, or a direct
        /// query. A node ID of 0 or less always gives an empty list.
        /// </summary>
        public List<LanguageDependentInformation> GetLanguageDependentInformationList(int nodeId, int langId, bool transaction) {
            if (nodeId <= 0) {
                return new List<LanguageDependentInformation>();
            }

            var repositoryStorage = Locator.Resolve<RepositoryStorage>();

            // With the LDI cache on, the per-node cache below is bypassed entirely.
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLdiCache) {
                return GetLanguageDependentInformationListUsingCache(nodeId, langId, transaction);
            }

            // The per-node cache key holds the node ID and the language.
            string infosCacheKey = @"ldilst_" + nodeId.ToString() + "_" + langId.ToString(CultureInfo.InvariantCulture);

            // The per-node list is cached only while the node cache is on. A hit returns the
            // stored list itself.
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache && repositoryStorage.ObjectCache.TryGetItem(infosCacheKey, out object infosCache)) {
                var infos = (List<LanguageDependentInformation>)infosCache;
                repositoryStorage.ObjectCacheStats[0]++;
                return infos;
            }

            // On a miss the list is built by the join query and then cached under the per-node
            // key.
            var tmp = GetLanguageDependentInformationListWithoutCache(nodeId, langId, transaction);

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache) {
                repositoryStorage.ObjectCache.Add(infosCacheKey, tmp);
                repositoryStorage.ObjectCacheStats[1]++; // Cache miss
            }

            return tmp;
        }

        /// <summary>
        /// Reads a node's language dependent information with one join query and folds the rows for
        /// the same information into a single entry per key.
        /// </summary>
        private List<LanguageDependentInformation> GetLanguageDependentInformationListWithoutCache(int nodeId, int langId, bool transaction) {
            if (nodeId <= 0) {
                return new List<LanguageDependentInformation>();
            }

            // The key is built from DialDefined, ID and link TypeName, so the same ID linked under
            // two TypeNames yields two entries.
            var ldiDict = new Dictionary<string, LanguageDependentInformation>();
            var query = @"SELECT ID, DialDefined, LanguageDependentInfoTypeID, LanguageID, Content, LanguageDependentInfoLink.TypeName
            FROM LanguageDependentInfoLink INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID
            WHERE LanguageDependentInfoLink.ParentID=" + nodeId.ToString();
            using var table = ExecuteDBQuery(query, null, transaction);
            int count = table.Rows.Count;
            for (int i = 0; i < count; i++) {
                int id = Convert.ToInt32(table.Rows[i]["ID"]);
                int dialDefined = Convert.ToInt32(table.Rows[i]["DialDefined"]);
                int infoTypeId = Convert.ToInt32(table.Rows[i]["LanguageDependentInfoTypeID"]);
                int tmpLangId = Convert.ToInt32(table.Rows[i]["LanguageID"]);
                string content = ((string)table.Rows[i]["Content"]).Trim();
                var typeName = table.Rows[i]["TypeName"].ToString();
                // Example: DialDefined 1, ID 7 and TypeName "0" give the key "1_7_0".
                string key = $"{dialDefined}_{id}_{typeName}";

                // For a key already seen, a row in the requested language sets Content, and any
                // other language goes to Translations. TryAdd keeps the first content seen for a
                // language.
                if (ldiDict.TryGetValue(key, out LanguageDependentInformation inf)) {
                    if (tmpLangId == langId) {
                        inf.Content = content;
                    } else {
                        inf.Translations.TryAdd(tmpLangId, content);
                    }
                    continue;
                } else if (tmpLangId == langId) {
                    // The first row of a key in the requested language creates the entry with its
                    // content.
                    var tmp = new LanguageDependentInformation {
                        ID = id,
                        Content = content,
                        InformationTypeID = infoTypeId,
                        DialDefined = dialDefined,
                        LangID = tmpLangId,
                        TypeName = typeName
                    };

                    ldiDict.Add(key, tmp);
                } else {
                    // The first row of a key in another language creates an entry without Content
                    // but with LangID set to the requested language. Its text goes into
                    // Translations. Example: rows (ID 7, lang 1 "A") then (ID 7, lang 2 "B") with
                    // requested lang 2 give Translations {1: "A"}, and the second row then sets
                    // Content "B".
                    var tmp = new LanguageDependentInformation {
                        ID = id,
                        InformationTypeID = infoTypeId,
                        DialDefined = dialDefined,
                        LangID = langId,
                        TypeName = typeName
                    };
                    tmp.Translations.Add(tmpLangId, content);
                    ldiDict.Add(key, tmp);
                }
            }

            return new List<LanguageDependentInformation>(ldiDict.Values);
        }

        /// <summary>
        /// Checks for every language dependend info (ldi) of the provided object, if an ldi info of the same type already exists in the database. 
        /// If this is the case refers this object to it, else an new entry in the database is created. After that the object is linked 
        /// to the language dependend info (ldi).
        /// </summary>
        /// <param name="baseObj"></param>
        public void SaveLangDepInfoList(BasicObject baseObj, bool transaction) {
            // An empty or whitespace TypeName is replaced with "0" on the caller's object before
            // the lookup and the link use it.
            foreach (var ldi in baseObj.LangDepInfos) {
                if (string.IsNullOrWhiteSpace(ldi.TypeName)) {
                    ldi.TypeName = "0";
                }

                // An existing row is reused only when its type, DialDefined, language and exact
                // content all match.
                var id = CheckLanguageDependentInformationInDB(ldi, transaction);
                if (id == -1) {
                    // With no match, a new ID is taken from the table, written into the object,
                    // inserted, and then linked to the node under the TypeName.
                    var nextLDtId = GetNextFreeId("LanguageDependentInfo", transaction);
                    ldi.ID = nextLDtId;
                    SaveLanguageDependentInformation(ldi);
                    CreateLinkIfNotExists(baseObj.ID, TableNames.Node, ldi.ID, TableNames.LanguageDependentInfo, ldi.TypeName);
                } else {
                    // With a match, the node is linked to the existing row. The object adopts that
                    // ID only if it has none yet (below 1), so an ID it already holds is kept.
                    CreateLinkIfNotExists(baseObj.ID, TableNames.Node, id, TableNames.LanguageDependentInfo, ldi.TypeName);
                    if (ldi.ID < 1) {
                        ldi.ID = id;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the language dependent information in the db.
        /// </summary>
        /// <param name="info">The language dependent information.</param>
        /// <returns>True if storing succeed.</returns>
        public bool SaveLanguageDependentInformation(LanguageDependentInformation info) {
            // Inserts the main row, and if requested, one extra row per translation under the same
            // ID, so one ID spans several language rows. The returned status reflects only the
            // main insert affecting exactly one row.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("ID", OleDbType.Integer, info.ID));
            parameters.Add(new OleDatabaseCommandParameter("Content", OleDbType.VarWChar, info.Content));
            parameters.Add(new OleDatabaseCommandParameter("InformationTypeID", OleDbType.Integer, info.InformationTypeID));
            parameters.Add(new OleDatabaseCommandParameter("DialDefined", OleDbType.Integer, info.DialDefined));
            parameters.Add(new OleDatabaseCommandParameter("LangID", OleDbType.Integer, info.LangID));
            var query = "INSERT INTO LanguageDependentInfo (ID, Content, LanguageDependentInfoTypeID, DialDefined, LanguageID ) " +
                "VALUES ([ID:], [Content:], [InformationTypeID:], [DialDefined:], [LangID:])";
            // Both this insert and the translation inserts pass true as the transaction argument,
            // whatever the caller uses.
            bool status = this.ExecuteDBNonQuery(query, parameters, true) == 1;

            // Translation rows are written only after the main row succeeded and only when
            // SaveTranslations is set. They copy the type and DialDefined but carry their own
            // language and content.
            if (status && info.SaveTranslations) {
                foreach (int tmpLangId in info.Translations.Keys) {
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    parameters.Add(new OleDatabaseCommandParameter("ID", OleDbType.Integer, info.ID));
                    parameters.Add(new OleDatabaseCommandParameter("Content", OleDbType.VarWChar, info.Translations[tmpLangId]));
                    parameters.Add(new OleDatabaseCommandParameter("InformationTypeID", OleDbType.Integer, info.InformationTypeID));
                    parameters.Add(new OleDatabaseCommandParameter("DialDefined", OleDbType.Integer, info.DialDefined));
                    parameters.Add(new OleDatabaseCommandParameter("LangID", OleDbType.Integer, tmpLangId));
                    ExecuteDBNonQuery(query, parameters, true);
                }
            }

            return status;
        }

        /// <summary>
        /// Checks if the given language dependent information is already stored in the database.
        /// </summary>
        /// <param name="info">The language dependent information to look for in the database.</param>
        /// <returns>The id of the linked language depandent information, -1 if not linked.</returns>
        public int CheckLanguageDependentInformationInDB(LanguageDependentInformation info, bool transaction) {
            // Returns the ID of the first stored row with the same type, DialDefined, language and
            // content, or -1 if there is none.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("InfoTypeID", OleDbType.Integer, info.InformationTypeID));
            parameters.Add(new OleDatabaseCommandParameter("DialDefined", OleDbType.Integer, info.DialDefined));
            parameters.Add(new OleDatabaseCommandParameter("LangID", OleDbType.Integer, info.LangID));
            // Content is not part of the SQL filter. It is compared in memory after the narrower
            // query.
            var query = "SELECT ID, Content FROM LanguageDependentInfo " +
                "WHERE LanguageDependentInfoTypeID=[InfoTypeID:] " +
                "AND DialDefined=[DialDefined:] " +
                "AND LanguageID=[LangID:]";

            using var table = ExecuteDBQuery(query, parameters, transaction);
            // The comparison is an exact, case-sensitive string match against the stored content
            // as read, without trimming. A null Content on the info never matches, so the result
            // is -1.
            var row = table.Rows.OfType<DataRow>().FirstOrDefault(row => row["Content"].ToString().Equals(info.Content));
            return row != null ? Convert.ToInt32(row["ID"]) : -1;
        }
    }
}
