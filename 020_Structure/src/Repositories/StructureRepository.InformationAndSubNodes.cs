/*
 * Reads and writes the information records attached to structure nodes, and reads the child nodes
 * under a parent, through parameterized queries run by ExecuteDBQuery and ExecuteDBNonQuery. Read
 * paths first consult the shared RepositoryStorage object cache when its flags allow. They count
 * hits in ObjectCacheStats[0] and stored misses in ObjectCacheStats[1]. Whole-table maps
 * ("inflist", "inflist_links", "subnodes") are loaded once and then filtered per node, while
 * narrower results are cached under keys built from the node ID, type and subtype. Saving
 * information reuses an existing row with identical type, DialDefined and content before
 * allocating a new ID and linking it to the node.
 */
namespace Structure.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;
    using Dial.Data.OleDatabases;

    internal partial class StructureRepository : DataRepository
    {
        /// <summary>
        /// Returns every Information linked to nodeID together with the SortNo of its link row, not
        /// the SortNo stored on the Information row. There is no guard for nodeID &lt;= 0, so such
        /// an ID simply matches no links and yields an empty list.
        /// </summary>
        public List<NumberedObject> GetInformationListWithSortNo(int nodeID, bool transaction)
        {
            List<NumberedObject> informationList = new();
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameter1 = new()
            {
                new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID)
            };

            using DataTable dataTable = ExecuteDBQuery("SELECT Information.ID, Information.DialDefined, InformationLink.SortNo, Information.InformationTypeID, Information.Content, Information.NumericContent\n            FROM Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID\n            WHERE (((InformationLink.ParentID)=[NodeID:]))", parameter1, transaction);
            int count = dataTable.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                int id = Convert.ToInt32(dataTable.Rows[i]["ID"]);
                int dialDefined = Convert.ToInt32(dataTable.Rows[i]["DialDefined"]);
                // A NULL link SortNo becomes 0 instead of failing in Convert.ToInt32.
                int sortNo = 0;
                if (dataTable.Rows[i]["SortNo"] != DBNull.Value)
                {
                    sortNo = Convert.ToInt32(dataTable.Rows[i]["SortNo"]);
                }
                int typeID = Convert.ToInt32(dataTable.Rows[i]["InformationTypeID"]);
                // Content is cast directly, so the column must hold a string; the numeric columns
                // go through Convert, which accepts any numeric database type.
                string content = (string)dataTable.Rows[i]["Content"];
                double numericContent = Convert.ToDouble(dataTable.Rows[i]["NumericContent"]);

                NumberedObject item = new()
                {
                    SortNo = sortNo,
                    Content = new Information(content)
                    {
                        ID = id,
                        InformationTypeID = typeID,
                        DialDefined = dialDefined,
                        NumericContent = numericContent
                    }
                };
                informationList.Add(item);
            }
            return informationList;
        }

        /// <summary>
        /// Builds one LanguageDependentInformation per distinct DialDefined, ID and TypeName under
        /// nodeID and merges the rows of every language into it. Text in langID lands in Content
        /// and text in other languages lands in Translations. Nonpositive node IDs return an empty
        /// list without querying.
        /// </summary>
        public List<NumberedObject> GetLanguageDependentInformationListWithSortNo(int nodeID, int langID, bool transaction)
        {
            if (nodeID <= 0) { return new List<NumberedObject>(); }

            // Group keys that already have an item in ldiList; being a List, each Contains check
            // scans it from the start.
            List<string> seenKeys = new();
            List<NumberedObject> ldiList = new();
            List<LangDepInfoPlain> plainList = new();

            // WITH SortNo
            string statement = "SELECT LanguageDependentInfo.ID, LanguageDependentInfo.LanguageID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.SortNo, LanguageDependentInfo.LanguageDependentInfoTypeID, LanguageDependentInfo.Content, LanguageDependentInfoLink.TypeName\n                            FROM LanguageDependentInfoLink INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID\n                            WHERE LanguageDependentInfoLink.ParentID=[NodeID:]";
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new()
            {
                new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID)
            };
            using DataTable dt = ExecuteDBQuery(statement, parameters, transaction);

            // TypeName is read only when the result set has that column; otherwise every TypeName
            // stays empty and the group key reduces to DialDefined and ID.
            bool colExists = dt.Columns.IndexOf("TypeName") >= 0;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                int currId = Convert.ToInt32(row["ID"]);

                int currDialDefined = Convert.ToInt32(row["DialDefined"]);
                int currSortNo = 0;
                if (row["SortNo"] != DBNull.Value)
                {
                    currSortNo = Convert.ToInt32(row["SortNo"]);
                }

                int currType = Convert.ToInt32(row["LanguageDependentInfoTypeID"]);
                int currLang = Convert.ToInt32(row["LanguageID"]);
                // Trimmed here, so both Content and Translations end up holding trimmed text.
                string currCont = ((string)row["Content"]).Trim();

                string currTypeName = string.Empty;
                // An exception while reading TypeName is caught and leaves the name empty.
                try
                {
                    if (colExists)
                    { currTypeName = dt.Rows[i]["TypeName"].ToString(); }
                }
                catch { }

                LangDepInfoPlain plain = new()
                {
                    ID = currId,
                    DialDefined = currDialDefined,
                    SortNo = currSortNo,
                    TypeID = currType,
                    TypeName = currTypeName,
                    LanguageId = currLang,
                    Content = currCont
                };
                plainList.Add(plain);
            }

            // Second pass over the buffered rows, handled in the order the query returned them;
            // that order decides which row creates each item.
            for (int j = 0; j < plainList.Count; j++)
            {
                int currId = plainList[j].ID;
                int currDialDefined = plainList[j].DialDefined;
                int currSortNo = plainList[j].SortNo;
                int currType = plainList[j].TypeID;
                int currLang = plainList[j].LanguageId;
                string currCont = plainList[j].Content;
                string currTypeName = plainList[j].TypeName;

                // Example: DialDefined 0, ID 42 and TypeName "Label" give the key "0_42_Label".
                string groupKey = currDialDefined + "_" + currId + "_" + currTypeName;


                if (!seenKeys.Contains(groupKey))
                {
                    // The first row of a group fixes the item's SortNo, type ID and type name;
                    // later rows of the same group only change its text.
                    if (currLang == langID)
                    {
                        LanguageDependentInformation parent = new()
                        {
                            ID = currId,
                            Content = currCont,
                            InformationTypeID = currType,
                            DialDefined = currDialDefined,
                            LangID = currLang,
                            TypeName = currTypeName
                        };
                        NumberedObject no2 = new()
                        {
                            SortNo = currSortNo,
                            Content = parent
                        };
                        ldiList.Add(no2);

                        seenKeys.Add(groupKey);
                    }
                    else
                    {
                        // The first row is in another language, so the item still reports LangID =
                        // langID but gets no Content, only this one translation. With langID 1, a
                        // first row in language 2 reading "Hallo" gives Translations {2: "Hallo"}
                        // and leaves Content unset until a language-1 row arrives.
                        LanguageDependentInformation parent2 = new()
                        {
                            ID = currId,
                            InformationTypeID = currType,
                            DialDefined = currDialDefined,
                            LangID = langID,
                            TypeName = currTypeName
                        };
                        parent2.Translations.Add(currLang, currCont);
                        NumberedObject no3 = new()
                        {
                            SortNo = currSortNo,
                            Content = parent2
                        };
                        ldiList.Add(no3);

                        seenKeys.Add(groupKey);
                    }


                }
                else
                {
                    LanguageDependentInformation parent = null;

                    // This match checks ID, DialDefined and TypeName, the same parts as the key,
                    // and takes the first item found.
                    foreach (var temp2 in ldiList)
                    {
                        if (((LanguageDependentInformation)temp2.Content).ID == currId && ((LanguageDependentInformation)temp2.Content).DialDefined == currDialDefined && ((LanguageDependentInformation)temp2.Content).TypeName == currTypeName)
                        {
                            parent = (LanguageDependentInformation)temp2.Content;
                            break;
                        }
                    }
                    // A key enters seenKeys only together with an item carrying the same ID,
                    // DialDefined and TypeName, so this search finds one whenever the key was already seen.
                    if (parent == null) { throw new System.NullReferenceException("LanguageDependentInformation is null"); }


                    // A later row in the requested language overwrites Content; for other
                    // languages TryAdd keeps the first text seen per language and ignores repeats.
                    if (currLang == langID)
                    {
                        parent.Content = currCont;
                    }
                    else
                    {
                        parent.Translations.TryAdd(currLang, currCont);
                    }
                }
            }

            return ldiList;
        }

        /// <summary>
        /// Loads every Information that has at least one InformationLink, keyed by ID, and caches
        /// the map under "inflist". It is stored only when UseCatalogueCache and UseNodeCache are
        /// both on. GetInformationListUsingCache calls it whenever UseInformationCache is on, so
        /// without UseNodeCache each call reloads the table.
        /// </summary>
        private Dictionary<int, Information> GetInformationList(bool transaction)
        {
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {
                if (repositoryStorage.ObjectCache.TryGetItem("inflist", out var cachedValue))
                {
                    repositoryStorage.ObjectCacheStats[0]++; // 0 is Cache Hit
                    return (Dictionary<int, Information>)cachedValue;
                }
            }

            // The inner join yields one row per link, so an Information linked to several nodes
            // comes back several times; SortNo is selected but not read below.
            using var dataTable = this.ExecuteDBQuery("SELECT Information.ID, Information.DialDefined, Information.SortNo, Information.InformationTypeID, Information.Content, Information.NumericContent\n            FROM Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID", parameters: null, transaction);
            int count = dataTable.Rows.Count;
            var infoList = new Dictionary<int, Information>();

            for (int i = 0; i < count; i++)
            {
                int id = Convert.ToInt32(dataTable.Rows[i]["ID"]);
                int dialDefined = Convert.ToInt32(dataTable.Rows[i]["DialDefined"]);

                int typeID = Convert.ToInt32(dataTable.Rows[i]["InformationTypeID"]);
                string content = (string)dataTable.Rows[i]["Content"];
                double numericContent = Convert.ToDouble(dataTable.Rows[i]["NumericContent"]);
                Information item = new(content)
                {
                    ID = id,
                    InformationTypeID = typeID,
                    DialDefined = dialDefined,
                    NumericContent = numericContent
                };

                // The indexer, unlike Add, overwrites on a repeated ID, so the duplicate rows from
                // the join leave a single entry instead of throwing.
                infoList[id] = item;
            }

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {
                repositoryStorage.ObjectCache.Add("inflist", infoList);
                repositoryStorage.ObjectCacheStats[1]++; // 1 is Cache Miss
            }

            return infoList;
        }

        /// <summary>
        /// Builds a map from each ParentID to its ChildIDs over all of InformationLink. The map is
        /// cached under "inflist_links" when UseCatalogueCache and UseInformationCache are both on.
        /// </summary>
        private Dictionary<int, List<int>> GetInformationLinksUsingCache(bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();

            // Try to get from cache first (if caches are used)
            if (storage.UseCatalogueCache && storage.UseInformationCache)
            {
                if (storage.ObjectCache.TryGetItem("inflist_links", out var cached))
                {
                    storage.ObjectCacheStats[0]++; // 0 = cache hit
                    return (Dictionary<int, List<int>>)cached;
                }
            }

            // Not in cache → do the DB query once
            var linkSet = new Dictionary<int, List<int>>(); // ParentID → List of ChildIDs

            using (var dataTable = this.ExecuteDBQuery("SELECT ParentID, ChildID FROM InformationLink",
                                                     parameters: null, transaction))
            {
                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    object? childObj = row["ChildID"];
                    // Links with a NULL end are skipped instead of failing in Convert.ToInt32.
                    if (childObj is System.DBNull) continue;

                    object? parentObj = row["ParentID"];
                    if (parentObj is System.DBNull) continue;

                    int childId = Convert.ToInt32(childObj);

                    int parentId = Convert.ToInt32(parentObj);

                    if (!linkSet.TryGetValue(parentId, out var children))
                    {
                        // The new list is stored in the map and bound to children in one step, so
                        // the Add below fills the stored list; child IDs keep row order and
                        // duplicates are kept.
                        children = linkSet[parentId] = new List<int>();
                    }
                    children.Add(childId);
                }
            }

            // Store in cache for next time (if caches are used)
            if (storage.UseCatalogueCache && storage.UseInformationCache)
            {
                storage.ObjectCache.Add("inflist_links", linkSet);
                storage.ObjectCacheStats[1]++; // 1 = cache miss → stored new data
            }

            return linkSet;
        }

        /// <summary>
        /// Resolves a node's information from the two whole-table maps. The link map gives the
        /// child IDs in link order, and the information map turns each ID into its object. Example:
        /// links {7: [3, 9]} with only ID 3 in the information map return just the Information for
        /// 3.
        /// </summary>
        private List<Information> GetInformationListUsingCache(int nodeID, bool transaction)
        {
            // Checked before any load, so a nonpositive ID never triggers the whole-table queries.
            if (nodeID <= 0) { return new(); }

            Dictionary<int, Information> informationListCache = GetInformationList(transaction);
            Dictionary<int, List<int>> internalGetInformationLinksUsingCache = GetInformationLinksUsingCache(transaction);

            List<int> nodeIDinformationIDs;
            if (!internalGetInformationLinksUsingCache.TryGetValue(nodeID, out nodeIDinformationIDs))
                return new();

            var result = new List<Information>(nodeIDinformationIDs.Count);
            foreach (int infoID in nodeIDinformationIDs)
            {
                // Linked IDs with no loaded Information are skipped without error.
                if (informationListCache.TryGetValue(infoID, out var info))
                {
                    result.Add(info);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the Information linked to nodeID. With UseCatalogueCache and UseInformationCache
        /// both on, it defers to the whole-table path. With only UseCatalogueCache on, it caches
        /// each node's list under "inflist_" plus the ID, e.g. "inflist_7". With caching off, it
        /// queries on every call.
        /// </summary>
        public List<Information> GetInformationList(int nodeID, bool transaction)
        {
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseInformationCache)
            {
                return GetInformationListUsingCache(nodeID, transaction);
            }

            string cacheKey = "inflist_" + nodeID.ToString();
            // The cache lookup runs before the nodeID check, so nonpositive IDs reach it as well.
            if (repositoryStorage.UseCatalogueCache)
            {
                if (repositoryStorage.ObjectCache.TryGetItem(cacheKey, out var cachedValue))
                {
                    repositoryStorage.ObjectCacheStats[0]++; // 0 is Cache Hit
                    return (List<Information>)cachedValue;
                }
            }

            List<Information> infoList = new();
            // Nonpositive IDs return this empty list without querying and without storing
            // anything.
            if (nodeID <= 0) { return infoList; }

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameter1 = new()
            {
                new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID)
            };

            using DataTable dataTable = ExecuteDBQuery("SELECT Information.ID, Information.DialDefined, Information.SortNo, Information.InformationTypeID, Information.Content, Information.NumericContent\n            FROM Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID\n            WHERE (((InformationLink.ParentID)=[NodeID:]))", parameter1, transaction);
            int count = dataTable.Rows.Count;

            for (int i = 0; i < count; i++)
            {
                int id = Convert.ToInt32(dataTable.Rows[i]["ID"]);
                int dialDefined = Convert.ToInt32(dataTable.Rows[i]["DialDefined"]);
                int typeID = Convert.ToInt32(dataTable.Rows[i]["InformationTypeID"]);
                string content = (string)dataTable.Rows[i]["Content"];
                double numericContent = Convert.ToDouble(dataTable.Rows[i]["NumericContent"]);
                Information item = new(content)
                {
                    ID = id,
                    InformationTypeID = typeID,
                    DialDefined = dialDefined,
                    NumericContent = numericContent
                };
                infoList.Add(item);
            }

            // The built list is stored and the miss counted only when UseCatalogueCache is on, so
            // ObjectCacheStats[1] counts stored results rather than every database read.
            if (repositoryStorage.UseCatalogueCache)
            {
                repositoryStorage.ObjectCache.Add(cacheKey, infoList);
                repositoryStorage.ObjectCacheStats[1]++; // 1 is Cache Miss
            }


            return infoList;
        }

        /// <summary>
        /// Persists each Information in baseObj.Infos and links it to baseObj; an identical
        /// existing row is reused by its ID, otherwise a new row is inserted. On the new path the
        /// order matters: SaveInformation writes info.ID, so it must already hold the freshly
        /// allocated ID, and the link then refers to that same ID.
        /// </summary>
        public void SaveInformationList(BasicObject baseObj, bool transaction)
        {
            foreach (Information info in baseObj.Infos)
            {
                int temp = CheckInformationInDB(info, transaction);
                // -1 is the CheckInformationInDB result for no matching row.
                if (temp == -1)
                {
                    int newID = GetNextFreeId("Information", transaction);
                    info.ID = newID;
                    SaveInformation(info);
                    CreateLinkIfNotExists(baseObj.ID, StructureEnums.TableNames.NodeLink, info.ID, StructureEnums.TableNames.Information);
                }
                else
                {
                    // With a match, the link points to the existing row's ID, and info.ID itself
                    // is left unchanged.
                    CreateLinkIfNotExists(baseObj.ID, StructureEnums.TableNames.NodeLink, temp, StructureEnums.TableNames.Information);
                }
            }
        }

        /// <summary>
        /// Finds an Information row equal to info in type, DialDefined, content and numeric content
        /// and returns its ID, or -1 when none matches; with several matches the first returned row
        /// wins.
        /// </summary>
        public int CheckInformationInDB(Information info, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterCollection = new()
            {
                new OleDatabaseCommandParameter("InfoTypeID", OleDbType.Integer, info.InformationTypeID),
                new OleDatabaseCommandParameter("DialDefined", OleDbType.Integer, info.DialDefined),
                new OleDatabaseCommandParameter("Content", OleDbType.VarWChar, info.Content),
                new OleDatabaseCommandParameter("NumericContent", OleDbType.Double, info.NumericContent)
            };
            // StrComp with compare mode 0 compares binary, so contents differing only in letter
            // case count as different; NumericContent must match exactly as a double.
            using (DataTable dataTable = ExecuteDBQuery("SELECT ID FROM Information WHERE InformationTypeID=[InfoTypeID:] AND DialDefined=[DialDefined:] AND StrComp(Content, [Content:], 0)= 0 AND NumericContent = [NumericContent:]", parameterCollection, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    return Convert.ToInt32(dataTable.Rows[0]["ID"]);
                }
                return -1;
            }
        }

        /// <summary>
        /// Inserts info under its current ID and reports true only when exactly one row was
        /// written. It always passes true as the transaction flag, whereas the readers take that
        /// flag from their caller.
        /// </summary>
        public bool SaveInformation(Information info)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameter1 = new()
            {
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, info.ID),
                new OleDatabaseCommandParameter("Content", OleDbType.VarWChar, info.Content),
                new OleDatabaseCommandParameter("NumericContent", OleDbType.Double, info.NumericContent),
                new OleDatabaseCommandParameter("InformationTypeID", OleDbType.Integer, info.InformationTypeID),
                new OleDatabaseCommandParameter("DialDefined", OleDbType.Integer, info.DialDefined)
            };

            return ExecuteDBNonQuery("INSERT INTO Information (ID, Content, NumericContent, InformationTypeID, DialDefined) VALUES ([ID:], [Content:], [NumericContent:], [InformationTypeID:], [DialDefined:])", parameter1, true) == 1;
        }

        // > NODE CACHE: loads all nodes and their child nodeIds
        internal Dictionary<int, List<Node>> GetSubNodes(bool transaction = false)
        {
            // Builds the child lists of every parent in NodeLink in one query. The result is
            // cached under "subnodes" when UseCatalogueCache and UseNodeCache are on, and
            // GetSubNodes(parentNodeId, transaction) reads from it while those flags are set.
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

            // Try to get from cache first (if caches are used)
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {
                if (repositoryStorage.ObjectCache.TryGetItem("subnodes", out var cachedValue))
                {
                    repositoryStorage.ObjectCacheStats[0]++; // 0 is Cache Hit
                    return (Dictionary<int, List<Node>>)cachedValue;
                }
            }

            // Not in cache → do the DB query once
            Dictionary<int, List<Node>> dictionary = [];



            // ORDER BY ParentID then SortNo, with rows appended in sequence, leaves each parent's
            // list in link SortNo order.
            using (DataTable dataTable = this.ExecuteDBQuery("SELECT Node.ID as ChildID, Node.NodeTypeID, Node.NodeSubTypeID, NodeLink.ParentID FROM NodeLink INNER JOIN Node ON NodeLink.ChildID = Node.ID ORDER BY NodeLink.ParentID, NodeLink.SortNo", parameters: null, transaction))
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    int upperNodeID = Convert.ToInt32(dataRow["ParentID"]);
                    int id = Convert.ToInt32(dataRow["ChildID"]);
                    int typeInt = Convert.ToInt32(dataRow["NodeTypeID"]);
                    int subTypeInt = Convert.ToInt32(dataRow["NodeSubTypeID"]);
                    // Type and subtype IDs are cast to the enums without range checks, so an ID
                    // with no matching enum member still produces a Node.
                    StructureEnums.NodeTypes type = (StructureEnums.NodeTypes)typeInt;
                    StructureEnums.NodeSubTypes subType = (StructureEnums.NodeSubTypes)subTypeInt;
                    Node item = new(id, type, subType);

                    if (dictionary.TryGetValue(upperNodeID, out var list))
                    {
                        list.Add(item);
                    }
                    else
                    {
                        dictionary.Add(upperNodeID, [item]);
                    }

                }



                // Store in cache for next time (if caches are used)
                if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
                {
                    repositoryStorage.ObjectCache.Add("subnodes", dictionary);
                    repositoryStorage.ObjectCacheStats[1]++; // 1 is Cache Miss
                }

                return dictionary;
            }

        }

        /// <summary>
        /// Returns the children of one parent. With UseCatalogueCache and UseNodeCache on, it looks
        /// the parent up in the whole-table map and gives a fresh empty list for a parent without
        /// children. Otherwise it queries through GetSubNodesInternal on each call.
        /// </summary>
        public List<Node> GetSubNodes(int parentNodeId, bool transaction)
        {

            string cacheKey = $"subnodes_{parentNodeId}";

            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {


                // The list returned is the one held inside the cached map, not a copy.
                if (GetSubNodes(transaction).TryGetValue(parentNodeId, out var list))
                {
                    return list;
                }
                else
                {
                    return new();
                }

            }

            List<Node> dictionary = this.GetSubNodesInternal(parentNodeId, transaction);

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {

                repositoryStorage.ObjectCache.Add(cacheKey, dictionary);
                repositoryStorage.ObjectCacheStats[1]++; // 1 is Cache Miss
            }

            return dictionary;
        }

        /// <summary>
        /// Returns a parent's children of one node type. Types accepted by IsNodeTypeCachable, or
        /// all types when UseNodeCacheForAllNodeTypes is on, are filtered from the whole-table
        /// list. Other types get their own cache entry, keyed like "subnodes_7_3" for parent 7 and
        /// type 3.
        /// </summary>
        public List<Node> GetSubNodes(int parentNodeId, int nodeType, bool transaction)
        {
            string cacheKey = $"subnodes_{parentNodeId}_{nodeType}";
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();


            // Try to get from cache first (if caches are used)
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {
                if (IsNodeTypeCachable(nodeType) || repositoryStorage.UseNodeCacheForAllNodeTypes)
                {
                    var fullCache = GetSubNodes(parentNodeId, transaction);

                    // Where plus ToList builds a new list on every call, so this filtered result
                    // is never stored itself; the Node's Type enum is cast back to its integer for
                    // the comparison.
                    return fullCache.Where(x => (int)x.Type == nodeType).ToList();
                }

                if (repositoryStorage.ObjectCache.TryGetItem(cacheKey, out var cachedValue))
                {
                    repositoryStorage.ObjectCacheStats[0]++; // 0 is Cache Hit
                    return (List<Node>)cachedValue;
                }


            }

            List<Node> dictionary = this.GetSubNodesInternal(parentNodeId, nodeType, transaction);

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {

                repositoryStorage.ObjectCache.Add(cacheKey, dictionary);
                repositoryStorage.ObjectCacheStats[1]++; // 1 is Cache Miss
            }

            return dictionary;
        }

        /// <summary>
        /// Applies the same scheme one level down: for cachable types, the type-filtered list is
        /// narrowed by subtype. For parent 7, type 3 and subtype 2, only the type-3 children whose
        /// SubType is 2 are kept. Other types use the key "subnodes_7_3_2".
        /// </summary>
        public List<Node> GetSubNodes(int parentNodeId, int nodeType, int nodeSubType, bool transaction)
        {
            string cacheKey = $"subnodes_{parentNodeId}_{nodeType}_{nodeSubType}";
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

            // Try to get from cache first (if caches are used)
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {
                if (IsNodeTypeCachable(nodeType) || repositoryStorage.UseNodeCacheForAllNodeTypes)
                {
                    // This call goes through the three-argument overload, whose identical
                    // cachability check routes it to the whole-table map.
                    var fullCache = GetSubNodes(parentNodeId, nodeType, transaction);

                    return fullCache.Where(x => (int)x.SubType == nodeSubType).ToList();
                }

                if (repositoryStorage.ObjectCache.TryGetItem(cacheKey, out var cachedValue))
                {
                    repositoryStorage.ObjectCacheStats[0]++; // 0 is Cache Hit
                    return (List<Node>)cachedValue;
                }

            }

            List<Node> dictionary = this.GetSubNodesInternal(parentNodeId, nodeType, nodeSubType, transaction);

            if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
            {

                repositoryStorage.ObjectCache.Add(cacheKey, dictionary);
                repositoryStorage.ObjectCacheStats[1]++; // 1 is Cache Miss
            }

            return dictionary;
        }


        /// <summary>Query: Get Subnodes but without ordering. Only gets the id, type, and subtype of all subnodes in one query.</summary>
        internal List<Node> GetSubNodesInternalFastUnordered(int parentNodeId, bool transaction)
        {
            // Parents up to TranslatableObject take the regular GetSubNodesInternal path; only
            // higher IDs use the two-query route below.
            if (parentNodeId <= StructureEnums.TopNode.TranslatableObject)
            {
                return this.GetSubNodesInternal(parentNodeId, transaction);
            }

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameter1 = new()
            {
                new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, parentNodeId)
            };


            // uniqueIDs feeds the IN list without repeats, while sortedIDs keeps every link row,
            // repeats included, in the order the first query returned them.
            HashSet<int> uniqueIDs = new();
            List<int> sortedIDs = new();

            // There is no ORDER BY, so the result follows whatever order the database returns the
            // link rows in.
            using (DataTable dataTable1 = ExecuteDBQuery("SELECT NodeLink.ChildID AS ChildID FROM NodeLink  WHERE NodeLink.ParentID=[NodeID:]", parameters: parameter1, transaction))
            {
                // early exit if no rows
                if (dataTable1.Rows.Count == 0)
                {
                    return new List<Node>();
                }

                foreach (int id in dataTable1.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["ChildID"])))
                {
                    uniqueIDs.Add(id);
                    sortedIDs.Add(id);
                }
            }

            // batch query
            string inParameter = string.Join(", ", uniqueIDs.Select(i => i));

            // The IDs are integers joined with ", ", e.g. "12, 15, 40", so the IN list is written
            // into the SQL text rather than passed as parameters.
            string query = $"SELECT Node.ID, Node.NodeTypeID, Node.NodeSubTypeID FROM Node WHERE Node.ID in ({inParameter})";

            using var dataTable = ExecuteDBQuery(query, parameters: null, transaction);

            // Keyed by Id so the nodes can be put back into link order; a child ID with no Node
            // row is absent here and drops out in the loop below.
            var dict = CreateNodeListFromGetSubNodeQuery(dataTable, "ID").ToDictionary(e => e.Id, e => e);

            // order and resolve
            List<Node> orderedNodes = new();

            // A child linked twice appears twice in the result, with both entries referring to the
            // same Node object.
            foreach (int id in sortedIDs)
            {
                if (dict.ContainsKey(id))
                {
                    orderedNodes.Add(dict[id]);
                }
            }

            return orderedNodes;
        }

        /// <summary>
        /// Uses the same two-query route as the overload above, adding a node type filter to the
        /// second query.
        /// </summary>
        internal List<Node> GetSubNodesInternalFastUnordered(int parentNodeId, int nodeType, bool transaction)
        {
            if (parentNodeId <= StructureEnums.TopNode.TranslatableObject)
            {
                return this.GetSubNodesInternal(parentNodeId, nodeType, transaction);
            }


            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameter1 = new()
            {
                new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, parentNodeId)
            };


            HashSet<int> uniqueIDs = new();
            List<int> sortedIDs = new();

            using (DataTable dataTable1 = ExecuteDBQuery("SELECT NodeLink.ChildID AS ChildID FROM NodeLink WHERE NodeLink.ParentID=[NodeID:]", parameters: parameter1, transaction))
            {
                // early exit if no rows
                if (dataTable1.Rows.Count == 0)
                {
                    return new List<Node>();
                }

                foreach (int id in dataTable1.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["ChildID"])))
                {
                    uniqueIDs.Add(id);
                    sortedIDs.Add(id);
                }
            }

            // batch query
            string inParameter = string.Join(", ", uniqueIDs.Select(i => i));

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameter2 = new()
            {
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, nodeType)
            };

            // Children of another type are missing from dict and fall out of the ordered result;
            // e.g. links [4, 5, 6] where only 5 has the type give [5].
            string query = $"SELECT Node.ID, Node.NodeTypeID, Node.NodeSubTypeID FROM Node WHERE Node.ID in ({inParameter}) AND Node.NodeTypeID=[NodeTypeID:]";

            using var dataTable = ExecuteDBQuery(query, parameters: parameter2, transaction);

            var dict = CreateNodeListFromGetSubNodeQuery(dataTable, "ID").ToDictionary(e => e.Id, e => e);

            // order and resolve
            List<Node> orderedNodes = new();

            foreach (int id in sortedIDs)
            {
                if (dict.ContainsKey(id))
                {
                    orderedNodes.Add(dict[id]);
                }
            }

            return orderedNodes;
        }





    }
}
