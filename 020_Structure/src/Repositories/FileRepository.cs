/*
 * Stores and loads file attachments across the Node, NodeLink, Link, FileName and FileContent
 * tables. A file node links through Link to a FileName row, and that row points at a FileContent
 * row holding bytes, checksum and category. Reads join these tables and either pull BinaryContent
 * in the query or fill it later from a checksum-keyed cache on RepositoryStorage. Storage flags
 * choose among direct queries, that cache, and a cached in-memory map of every file link grouped
 * by top node. Saves reuse content rows by checksum and name rows by label plus content id before
 * inserting, and deletes drop content only once no name refers to it.
 */
using Dial.Data.OleDatabases;
using StructureEnums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Structure.Repositories
{
    using System.Data.Common;

    /// <summary>
    /// Data access for file nodes on top of DataRepository's ExecuteDBQuery and ExecuteDBNonQuery;
    /// methods resolve RepositoryStorage and StructureRepository through Locator when they run
    /// instead of keeping them in fields, so storage flags are read again on each call.
    /// </summary>
    internal class FileRepository : DataRepository
    {
        /// <summary>
        /// Content-free snapshot of one FileName and FileContent pair as seen under one node
        /// subtype; the by-top-node map builder creates one instance per distinct content id and
        /// subtype and shares it among all link rows with that key.
        /// </summary>
        private sealed class FileContent
        {
            public int FileNameId { get; set; }
            public string FileName { get; set; }
            public int FileContentId { get; set; }
            public int NodeSubType { get; set; }
            public int FileCategory { get; set; }
            public string Checksum { get; set; }
        }

        /// <summary>
        /// One row of the cached file map: a file node, the top node above it through NodeLink, and
        /// the shared FileContent snapshot. A file node listed under several top nodes yields one
        /// link per top node.
        /// </summary>
        private sealed class FileContentNodeLink
        {
            public FileContent FileContent { get; set; }
            public int FileNodeId { get; set; }
            /// <summary>
            /// Parent id taken from NodeLink; it is the grouping key of the by-top-node dictionary.
            /// </summary>
            public int TopNodeId { get; set; }
        }

        public FileRepository(DBI dbi) : base(dbi) {}

        /// <summary>
        /// Lists the FileName rows linked from File nodes of subtype LDC as Items of id, label and
        /// content id, sorted by label. The column aliased FileNodeID holds FileName.ID, so each
        /// Item carries the FileName id, not a node id. The checksum is selected but not copied
        /// into the Item.
        /// </summary>
        public List<Item> GetLDCItems(bool transaction)
        {
            var items = new List<Item>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                           {
                               new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int) NodeTypes.File),
                               new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer,
                                                               (int) NodeSubTypes.LDC),
                               new OleDatabaseCommandParameter("TableNameID", OleDbType.Integer,
                                                               (int) TableNames.FileName)
                           };
            // DISTINCT collapses rows where several LDC nodes link to the same FileName, so a
            // shared file name appears once.
            const string sqlStr = @"SELECT DISTINCT FileName.ID AS FileNodeID, FileName.Label, FileContent.ID AS FileContentID, FileContent.CheckSum
            FROM (Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID
            WHERE (((Node.NodeTypeID)=[NodeTypeID:]) AND ((Node.NodeSubTypeID)=[NodeSubTypeID:]) AND ((Link.ChildTableNameID)=[TableNameID:])) ORDER BY FileName.Label";
            using(var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = dataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int fileNodeId = Convert.ToInt32(dataTable.Rows[i]["FileNodeID"]);
                    string fileName = (string) dataTable.Rows[i]["Label"];
                    int fileContentId = Convert.ToInt32(dataTable.Rows[i]["FileContentID"]);
                    Item item = new Item(fileNodeId, fileName, fileContentId);
                    items.Add(item);
                }
                return items;
            }
        }

        /// <summary>
        /// Returns the files hung under a top node. ForSearchTableBuilderOnly diverts to a
        /// content-free list, and an active content cache diverts to GetFileListUsingCache. Only
        /// the remaining path reads BinaryContent in the query itself and also fills LangDepInfos
        /// for each file.
        /// </summary>
        public List<File> GetFileList(int nodeId, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            if (storage.ForSearchTableBuilderOnly)
            {
                return GetFileListWithoutContent(nodeId, transaction);
            }
            // The !DeactivateFileCache test pairs with GetFileListUsingCache, which calls back
            // into this method when the cache is deactivated; this branch is then skipped, so the
            // two methods do not bounce between each other.
            if (storage.UseFileContentCache && !storage.DeactivateFileCache)
            {
                return GetFileListUsingCache(nodeId, transaction);
            }

            var repo = Locator.Resolve<StructureRepository>();
            var fileList = new List<File>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameTableID", OleDbType.Integer, (int) TableNames.FileName),
                new OleDatabaseCommandParameter("TopNodeID", OleDbType.Integer, nodeId),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int) NodeTypes.File)
            };
            // The top node reaches file nodes through NodeLink, each file node reaches its
            // FileName through Link rows whose ChildTableNameID names the FileName table, and
            // FileName then joins FileContent. A file node without a FileName link, or a top node
            // without files, contributes no rows.
            string sqlStr = @"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.Label AS NodeLabel, FileContent.FileCategory, FileContent.BinaryContent, FileContent.CheckSum, Node.ID AS FileNodeID
            FROM (NodeLink INNER JOIN Node AS TopNode ON NodeLink.ParentID = TopNode.ID) INNER JOIN ((Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON NodeLink.ChildID = Node.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND TopNode.ID=[TopNodeID:] AND Node.NodeTypeID=[NodeTypeID:]";
            using (var bigDataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = bigDataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int fileNodeId = Convert.ToInt32(bigDataTable.Rows[i]["FileNodeID"]);
                    int fileNameId = Convert.ToInt32(bigDataTable.Rows[i]["FileNameID"]);
                    int fileContentId = Convert.ToInt32(bigDataTable.Rows[i]["FileContentID"]);
                    string fileName = (string) bigDataTable.Rows[i]["Label"];
                    int nodeSubType = Convert.ToInt32(bigDataTable.Rows[i]["NodeSubTypeID"]);
                    int fileCategory;
                    // Convert.ToInt32 throws on DBNull and the row indexer throws when the column
                    // is absent, so either case lands in the catch and sets category 0 instead of
                    // failing the whole list.
                    try
                    {
                        fileCategory = Convert.ToInt32(bigDataTable.Rows[i]["FileCategory"]);
                    }
                    catch
                    {
                        fileCategory = 0; // backward compatibility
                    }
                    var binaryContent = (byte[]) bigDataTable.Rows[i]["BinaryContent"];
                    var checkSum = (string) bigDataTable.Rows[i]["CheckSum"];
                    // Each file costs two more queries through StructureRepository for its
                    // information and language-dependent lists, so the work grows with the number
                    // of files.
                    var file = new File
                    {
                        ID = fileNodeId,
                        FileNameID = fileNameId,
                        FileContentID = fileContentId,
                        FileName = fileName,
                        FileCategory = fileCategory,
                        BinaryContent = binaryContent,
                        Checksum = checkSum,
                        NodeType = (int) NodeTypes.File,
                        NodeSubType = nodeSubType,
                        Infos = repo.GetInformationList(fileNodeId, transaction),
                        LangDepInfos = repo.GetLanguageDependentInformationList(fileNodeId, 0, transaction)
                    };
                    fileList.Add(file);
                }
                return fileList;
            }
        }

        /// <summary>
        /// Builds the list without bytes and fills each BinaryContent from storage.FileContentCache
        /// by checksum, reading FileContent only on a miss and storing the result, so files that
        /// share a checksum load their bytes once per cache lifetime. Node ids of zero or below
        /// return an empty list without touching the database.
        /// </summary>
        public List<File> GetFileListUsingCache(int nodeID, bool transaction)
        {
            if (nodeID <= 0)
                return new List<File>();
            var storage = Locator.Resolve<RepositoryStorage>();
            if (!storage.DeactivateFileCache)
            {
                // These rows carry no bytes and may come from the in-memory map, so the lookups
                // below are the only place this path reads FileContent.BinaryContent.
                List<File> fileList = GetFileListWithoutContent(nodeID, transaction);
                for (int i = 0; i < fileList.Count; i++)
                {
                    if (storage.FileContentCache.ContainsKey(fileList[i].Checksum))
                    {
                        fileList[i].BinaryContent = storage.FileContentCache.GetItem(fileList[i].Checksum);
                    }
                    else
                    {
                        // Whatever GetFileContent returns for the checksum, including null when no
                        // row matches, is stored in the cache and assigned to the file.
                        byte[] fileContent = GetFileContent(fileList[i].Checksum, transaction);
                        storage.FileContentCache.Add(fileList[i].Checksum, fileContent);
                        fileList[i].BinaryContent = fileContent;
                    }
                }
                return fileList;
            }
            // Reached only when the cache is deactivated; GetFileList then skips its cache branch
            // and reads the bytes in its own query.
            return GetFileList(nodeID, transaction);
        }

        /// <summary>
        /// Gives the same files as GetFileList without BinaryContent. With UseCatalogueCache and
        /// UseFileContentTableCache both set it answers from the in-memory map; otherwise it
        /// queries on each call. Infos are loaded per file on both paths, LangDepInfos only while
        /// LoadFileContentWithoutLdi is unset.
        /// </summary>
        public List<File> GetFileListWithoutContent(int nodeID, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            if (storage.UseCatalogueCache && storage.UseFileContentTableCache)
            {
                return GetFileListWithoutContentUsingCache(nodeID, transaction);
            }
            var repo = Locator.Resolve<StructureRepository>();
            var fileList = new List<File>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameTableID", OleDbType.Integer, (int) TableNames.FileName),
                new OleDatabaseCommandParameter("TopNodeID", OleDbType.Integer, nodeID),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int) NodeTypes.File)
            };
            // Same joins as GetFileList minus FileContent.BinaryContent, so the blobs are not
            // transferred.
            string sqlStr = @"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.Label AS NodeLabel, FileContent.FileCategory, FileContent.CheckSum, Node.ID AS FileNodeID
            FROM (NodeLink INNER JOIN Node AS TopNode ON NodeLink.ParentID = TopNode.ID) INNER JOIN ((Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON NodeLink.ChildID = Node.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND TopNode.ID=[TopNodeID:] AND Node.NodeTypeID=[NodeTypeID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = dataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int fileNodeId = Convert.ToInt32(dataTable.Rows[i]["FileNodeID"]);
                    int fileNameId = Convert.ToInt32(dataTable.Rows[i]["FileNameID"]);
                    int fileContentId = Convert.ToInt32(dataTable.Rows[i]["FileContentID"]);
                    string fileName = (string) dataTable.Rows[i]["Label"];
                    int nodeSubType = Convert.ToInt32(dataTable.Rows[i]["NodeSubTypeID"]);
                    int fileCategory;
                    try
                    {
                        fileCategory = Convert.ToInt32(dataTable.Rows[i]["FileCategory"]);
                    }
                    catch
                    {
                        fileCategory = 0; // backward compatibility
                    }
                    var checkSum = (string) dataTable.Rows[i]["CheckSum"];
                    var file = new File
                    {
                        ID = fileNodeId,
                        FileNameID = fileNameId,
                        FileContentID = fileContentId,
                        FileName = fileName,
                        FileCategory = fileCategory,
                        Checksum = checkSum,
                        NodeType = (int) NodeTypes.File,
                        NodeSubType = nodeSubType,
                        Infos = repo.GetInformationList(fileNodeId, transaction)
                    };
                    if (!storage.LoadFileContentWithoutLdi)
                    {
                        file.LangDepInfos = repo.GetLanguageDependentInformationList(fileNodeId, 0, transaction);
                    }
                    fileList.Add(file);
                }
                return fileList;
            }
        }

        /// <summary>
        /// Looks up the top node in the cached map and builds a new File from each link, so callers
        /// get fresh objects and never hold the shared snapshots. An unknown top node gives an
        /// empty list. Infos, and LangDepInfos unless LoadFileContentWithoutLdi is set, are still
        /// queried per file.
        /// </summary>
        private List<File> GetFileListWithoutContentUsingCache(int nodeID, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            var repo = Locator.Resolve<StructureRepository>();
            List<FileContentNodeLink> filesOfTopNode;
            // The first call here builds and caches the map for every top node at once, so only
            // that first lookup pays for the all-files query.
            if (!GetFileContentListWithoutContentByTopNodeIdUsingCache(transaction).TryGetValue(nodeID, out filesOfTopNode))
            {
                return new List<File>();
            }
            var fileList = new List<File>(filesOfTopNode.Count);
            foreach (var file in filesOfTopNode)
            {
                File newFile = new File
                               {
                                   ID = file.FileNodeId,
                                   FileNameID = file.FileContent.FileNameId,
                                   FileContentID = file.FileContent.FileContentId,
                                   FileName = file.FileContent.FileName,
                                   FileCategory = file.FileContent.FileCategory,
                                   Checksum = file.FileContent.Checksum,
                                   NodeType = (int)NodeTypes.File,
                                   NodeSubType = file.FileContent.NodeSubType,
                                   Infos = repo.GetInformationList(file.FileNodeId, transaction)
                               };
                if (!storage.LoadFileContentWithoutLdi)
                {
                    newFile.LangDepInfos = repo.GetLanguageDependentInformationList(file.FileNodeId, 0, transaction);
                }
                fileList.Add(newFile);
            }
            return fileList;
        }

        /// <summary>
        /// Builds a map from top node id to every file link under it with one query that has no top
        /// node filter, and stores it in ObjectCache under a fixed key. Later calls return the
        /// stored instance as is; ObjectCacheStats[0] counts those hits and ObjectCacheStats[1]
        /// counts builds. Because the cached instance itself is returned, callers must not modify
        /// it.
        /// </summary>
        private Dictionary<int, List<FileContentNodeLink>> GetFileContentListWithoutContentByTopNodeIdUsingCache(bool transaction)
        {
            var result = new Dictionary<int, List<FileContentNodeLink>>();
            var fileContentDict = new Dictionary<string, FileContent>();
            var cache = Locator.Resolve<RepositoryStorage>();
            object obj;
            if (cache.ObjectCache.TryGetItem("filecontentlistbytopnode", out obj))
            {
                var resultC = (Dictionary<int, List<FileContentNodeLink>>)obj;
                cache.ObjectCacheStats[0]++;
                return resultC;
            }
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameTableID", OleDbType.Integer, (int) TableNames.FileName),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int) NodeTypes.File)
            };
            string sqlStr = @"SELECT Node.ID AS FileNodeID, TopNode.ID AS TopNodeID, FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.Label AS NodeLabel, FileContent.FileCategory, FileContent.CheckSum
            FROM (NodeLink INNER JOIN Node AS TopNode ON NodeLink.ParentID = TopNode.ID) INNER JOIN ((Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON NodeLink.ChildID = Node.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND Node.NodeTypeID=[NodeTypeID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = dataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int fileContentId = Convert.ToInt32(dataTable.Rows[i]["FileContentID"]);
                    int nodeSubType = Convert.ToInt32(dataTable.Rows[i]["NodeSubTypeID"]);
                    // Key of content id and node subtype, e.g. content 12 under subtype 3 gives
                    // 12:3; later rows with that key reuse the first row's FileContent object,
                    // including its label and FileName id.
                    string fileIdSubType = $"{fileContentId}:{nodeSubType}";
                    FileContent fileContent;
                    if (!fileContentDict.TryGetValue(fileIdSubType, out fileContent))
                    {
                        int fileCategory;
                        try
                        {
                            fileCategory = Convert.ToInt32(dataTable.Rows[i]["FileCategory"]);
                        }
                        catch
                        {
                            fileCategory = 0; // backward compatibility
                        }
                        // The chained assignment stores the new snapshot in the dictionary and the
                        // local at once, so the link built below points at the dictionary's
                        // instance.
                        fileContent = fileContentDict[fileIdSubType] =
                            new FileContent
                                {
                                    FileName = (string) dataTable.Rows[i]["Label"],
                                    FileNameId = Convert.ToInt32(dataTable.Rows[i]["FileNameID"]),
                                    FileContentId = fileContentId,
                                    NodeSubType = nodeSubType,
                                    FileCategory = fileCategory,
                                    Checksum = (string) dataTable.Rows[i]["CheckSum"]
                                };
                    }
                    var fileLink = new FileContentNodeLink
                    {
                        FileContent = fileContent,
                        FileNodeId = Convert.ToInt32(dataTable.Rows[i]["FileNodeID"]),
                        TopNodeId = Convert.ToInt32(dataTable.Rows[i]["TopNodeID"])
                    };
                    // Links are grouped by top node, creating the list on first sight; a top node
                    // with no file rows never becomes a key, which
                    // GetFileListWithoutContentUsingCache turns into an empty list.
                    List<FileContentNodeLink> filesOfNode;
                    if (!result.TryGetValue(fileLink.TopNodeId, out filesOfNode))
                    {
                        filesOfNode = result[fileLink.TopNodeId] = new List<FileContentNodeLink>();
                    }
                    filesOfNode.Add(fileLink);
                }
                // The map is stored only after all rows are read; an exception inside the loop
                // leaves no entry, so the next call rebuilds from the database.
                cache.ObjectCache.Add("filecontentlistbytopnode", result);
                cache.ObjectCacheStats[1]++;
                return result;
            }
        }

        /// <summary>
        /// Reindexes the cached by-top-node map by file node id, keeping one link per file node.
        /// The reindexed dictionary is cached only while UseFileContentTableCacheByFileNodeId is
        /// set; otherwise it is rebuilt from the cached top-node map on every call.
        /// </summary>
        private Dictionary<int, FileContentNodeLink> GetFileContentListWithoutContentByFileNodeIdUsingCache(bool transaction)
        {
            var cache = Locator.Resolve<RepositoryStorage>();
            object obj;
            // The flag is tested before the cache lookup as well, so a by-file-node map left in
            // ObjectCache is ignored once the flag is cleared.
            if (cache.UseFileContentTableCacheByFileNodeId &&
                cache.ObjectCache.TryGetItem("filecontentlistbyfilenode", out obj))
            {
                var resultC = (Dictionary<int, FileContentNodeLink>)obj;
                cache.ObjectCacheStats[0]++;
                return resultC;
            }
            var filesOfTopNode = GetFileContentListWithoutContentByTopNodeIdUsingCache(transaction);
            var result = new Dictionary<int, FileContentNodeLink>();
            // The Where filter runs lazily inside the foreach, so it sees entries added in earlier
            // iterations and keeps the first link per file node; for a file under top nodes 4 and
            // 9, the link from whichever list the dictionary enumerates first is kept.
            foreach (var file in filesOfTopNode.Values.SelectMany(x => x)
                .Where(content => !result.ContainsKey(content.FileNodeId)))
            {
                result[file.FileNodeId] = file;
            }
            if (cache.UseFileContentTableCacheByFileNodeId)
            {
                cache.ObjectCache.Add("filecontentlistbyfilenode", result);
                cache.ObjectCacheStats[1]++;
            }
            return result;
        }

        /// <summary>
        /// Aligns the files under baseObjectID with fileList: stored files whose node ID is absent
        /// from the list are deleted with their links, then each entry with a non-null FileName is
        /// saved and linked to the base node. Null entries are skipped in both passes. Matching is
        /// by node ID, so an entry with ID -1 never matches a stored file.
        /// </summary>
        public void SaveFileList(int baseObjectID, List<File> fileList, bool transaction)
        {
            var repo = Locator.Resolve<StructureRepository>();
            // Current files come through GetFileList and may take the cache path; only their IDs
            // are used here.
            List<File> oldList = GetFileList(baseObjectID, transaction);
            foreach (File oldFile in oldList)
            {
                bool found = false;
                foreach (File file in fileList)
                {
                    if (file != null && oldFile.ID == file.ID)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    repo.DeleteLinks(oldFile.ID, transaction); // remove links between file node and top node
                    repo.DeleteAllInfoLinks(oldFile.ID, transaction); // remove links between information and file node
                    repo.DeleteAllLangDepInfoLinks(oldFile.ID, transaction); // remove links between language dependent info and file node
                    // The node row goes after its links; the node-to-node link from the base
                    // object is removed only if CheckLinkInDb still finds it.
                    repo.DeleteNode(oldFile.ID, transaction);
                    if (repo.CheckLinkInDb(baseObjectID, TableNames.Node, oldFile.ID, TableNames.Node, transaction))
                    {
                        repo.DeleteLink(baseObjectID, oldFile.ID, TableNames.Node, transaction);
                    }
                }
            }
            foreach (File file in fileList)
            {
                if (file != null && file.FileName != null)
                {
                    // SaveFile returns the node id, which is newly assigned for entries with ID
                    // -1; CreateLinkIfNotExists keeps repeated saves from adding a second link to
                    // the base node.
                    int fileId = SaveFile(file, true);
                    repo.CreateLinkIfNotExists(baseObjectID, TableNames.Node, fileId, TableNames.Node);
                }
            }
        }

        /// <summary>
        /// Persists a File and returns its node id. ID -1 marks a new node: content and name rows
        /// are reused when found, a Node row is inserted with the next free id, and info entries
        /// are matched or inserted one by one. Any other ID updates an existing node by relinking
        /// it to the resolved FileName and rewriting its info links.
        /// </summary>
        public int SaveFile(File file, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            // Bytes are cached only when the checksum is absent, so an existing entry for that
            // checksum is kept as it is, and later reads by this checksum need no query.
            if (!storage.DeactivateFileCache && !storage.FileContentCache.ContainsKey(file.Checksum))
            {
                storage.FileContentCache.Add(file.Checksum, file.BinaryContent);
            }
            var repo = Locator.Resolve<StructureRepository>();
            if (file.ID == -1)
            {
                // Content rows are shared by checksum: a match returns its id and the bytes held
                // in the File are not written; -1 leads to an insert under a fresh id.
                file.FileContentID = CheckFileContentInDB(file, transaction);
                if (file.FileContentID == -1)
                {
                    file.FileContentID = repo.GetNextFreeId(RepositoryTables.FileContent, transaction);
                    var contentParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, file.FileContentID),
                        new OleDatabaseCommandParameter("BinaryContent", OleDbType.Binary, file.BinaryContent),
                        new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.Checksum),
                        new OleDatabaseCommandParameter("FileCategory", OleDbType.Integer, file.FileCategory)
                    };
                    const string contentSQLStr = @"INSERT INTO FileContent (ID, BinaryContent, CheckSum, FileCategory) VALUES ([ID:], [BinaryContent:], [CheckSum:], [FileCategory:])";
                    // Each insert must report exactly one affected row; otherwise a bare Exception
                    // is thrown and the remaining steps, including the node insert, do not run.
                    if (ExecuteDBNonQuery(contentSQLStr, contentParameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }
                // FileName rows are shared by label plus content id, so the same bytes saved under
                // two labels yield two FileName rows pointing at one FileContent row.
                file.FileNameID = GetFileNameID(file.FileName, file.FileContentID, transaction);
                if (file.FileNameID == -1)
                {
                    file.FileNameID = repo.GetNextFreeId(RepositoryTables.FileName, transaction);
                    // The parameters named BinaryContent and CheckSum carry the label and the
                    // content id, matching the Label and FileContentID columns of the statement
                    // below.
                    var nameParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, file.FileNameID),
                        new OleDatabaseCommandParameter("BinaryContent", OleDbType.VarWChar, file.FileName),
                        new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.FileContentID)
                    };
                    const string nameSQLStr = @"INSERT INTO FileName (ID, Label, FileContentID) VALUES ([ID:], [BinaryContent:], [CheckSum:])";
                    if (ExecuteDBNonQuery(nameSQLStr, nameParameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }
                // The node id is assigned only after content and name rows exist, and it is
                // written back into file.ID so the caller's object now reads as saved.
                file.ID = repo.GetNextFreeId(RepositoryTables.Node, transaction);
                var fileParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new OleDatabaseCommandParameter("FileNodeID", OleDbType.Integer, file.ID),
                    new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int) NodeTypes.File),
                    new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, file.NodeSubType)
                };
                const string sqlStr = @"INSERT INTO Node (ID, NodeTypeID, NodeSubTypeID) VALUES ([FileNodeID:], [NodeTypeID:], [NodeSubTypeID:])";
                if (ExecuteDBNonQuery(sqlStr, fileParameters, transaction) != 1)
                {
                    throw new Exception();
                }
                // Links the node to its FileName through the Link table, the same path every read
                // query in this class follows.
                repo.CreateLinkIfNotExists(file.ID, TableNames.Node, file.FileNameID, TableNames.FileName);

                // file.LangDepInfos and file.Infos are enumerated directly, so both must be
                // non-null collections; a match found by CheckLanguageDependentInformationInDB is
                // linked as is instead of being stored again.
                foreach (var langDepInfo in file.LangDepInfos)
                {
                    int langInfoID = repo.CheckLanguageDependentInformationInDB(langDepInfo, transaction);
                    if (langInfoID == -1)
                    {
                        int nextFreeLangInfoId = repo.GetNextFreeId(RepositoryTables.LanguageDependentInfo, transaction);
                        // The fresh id is written into the caller's entry before
                        // SaveLanguageDependentInformation so that the saved row and the link
                        // below use the same id.
                        langDepInfo.ID = nextFreeLangInfoId;
                        repo.SaveLanguageDependentInformation(langDepInfo);
                        repo.CreateLinkIfNotExists(file.ID, TableNames.Node, langDepInfo.ID, TableNames.LanguageDependentInfo);
                    }
                    else
                    {
                        repo.CreateLinkIfNotExists(file.ID, TableNames.Node, langInfoID, TableNames.LanguageDependentInfo);
                    }
                }
                // Same match-or-insert pattern as above, for plain information entries.
                foreach (var info in file.Infos)
                {
                    int infoID = repo.CheckInformationInDB(info, transaction);
                    if (infoID == -1)
                    {
                        int nextFreeInfoId = repo.GetNextFreeId(RepositoryTables.Information, transaction);
                        info.ID = nextFreeInfoId;
                        repo.SaveInformation(info);
                        repo.CreateLinkIfNotExists(file.ID, TableNames.Node, info.ID, TableNames.Information);
                    }
                    else
                    {
                        repo.CreateLinkIfNotExists(file.ID, TableNames.Node, infoID, TableNames.Information);
                    }
                }
                return file.ID;
            }
            else
            {
                // The node's current FileName link is removed first, so the link created after
                // resolving name and content replaces it instead of adding a second one.
                repo.DeleteLinkByChildType(file.ID, (int) TableNames.FileName, transaction);
                // Content and name are resolved exactly as on the insert path; this branch does
                // not delete the previous FileContent or FileName rows, cleanup of that kind lives
                // in SaveFileWithoutNode and DeleteFile.
                file.FileContentID = CheckFileContentInDB(file, transaction);
                if (file.FileContentID == -1)
                {
                    file.FileContentID = repo.GetNextFreeId(RepositoryTables.FileContent, transaction);
                    var updateParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, file.FileContentID),
                        new OleDatabaseCommandParameter("BinaryContent", OleDbType.Binary, file.BinaryContent),
                        new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.Checksum),
                        new OleDatabaseCommandParameter("FileCategory", OleDbType.Integer, file.FileCategory)
                    };
                    const string sqlUpdateStr = @"INSERT INTO FileContent (ID, BinaryContent, CheckSum, FileCategory) VALUES ([ID:], [BinaryContent:], [CheckSum:], [FileCategory:])";
                    if (ExecuteDBNonQuery(sqlUpdateStr, updateParameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }
                file.FileNameID = GetFileNameID(file.FileName, file.FileContentID, transaction);
                if (file.FileNameID == -1)
                {
                    file.FileNameID = repo.GetNextFreeId(RepositoryTables.FileName, transaction);
                    var updateNameParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, file.FileNameID),
                        new OleDatabaseCommandParameter("BinaryContent", OleDbType.VarWChar, file.FileName),
                        new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.FileContentID)
                    };
                    const string nameUpdateSQLStr = @"INSERT INTO FileName (ID, Label, FileContentID) VALUES ([ID:], [BinaryContent:], [CheckSum:])";
                    if (ExecuteDBNonQuery(nameUpdateSQLStr, updateNameParameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }
                repo.CreateLinkIfNotExists(file.ID, TableNames.Node, file.FileNameID, TableNames.FileName);
                // For an existing node the info links are dropped and the lists rewritten through
                // StructureRepository's SaveLangDepInfoList and SaveInformationList, instead of
                // the per-entry matching used for new nodes.
                repo.DeleteAllInfoLinks(file.ID, transaction);
                repo.DeleteAllLangDepInfoLinks(file.ID, transaction);
                repo.SaveLangDepInfoList(file, transaction);
                repo.SaveInformationList(file, transaction);
                return file.ID;
            }
        }

        /// <summary>
        /// Returns the bytes of the content row with this id, or null when there is no such row.
        /// </summary>
        public byte[] GetFileContent(int fileContentID, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, fileContentID)
            };
            const string sqlStr = @"SELECT BinaryContent FROM FileContent WHERE ID = [FileContentID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                byte[] fileContent = null;
                if (dataTable.Rows.Count > 0)
                    fileContent = (byte[]) dataTable.Rows[0]["BinaryContent"];
                return fileContent;
            }
        }

        /// <summary>
        /// Looks up bytes by checksum; the cache paths call this on a miss, and when several rows
        /// share a checksum the first returned row is used.
        /// </summary>
        public byte[] GetFileContent(string checksum, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileCheckSum", OleDbType.VarChar, checksum)
            };
            const string sqlStr = @"SELECT BinaryContent FROM FileContent WHERE CheckSum = [FileCheckSum:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                byte[] fileContent = null;
                if (dataTable.Rows.Count > 0)
                    fileContent = (byte[]) dataTable.Rows[0]["BinaryContent"];
                return fileContent;
            }
        }

        /// <summary>
        /// Reads the ReducedImageFileContent column that SaveReducedImageFileContent fills, looked
        /// up by checksum; returns null when no row matches.
        /// </summary>
        public byte[] GetReducedFileContent(string checksum, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileCheckSum", OleDbType.VarChar, checksum)
            };
            const string sqlStr = @"SELECT ReducedImageFileContent FROM FileContent WHERE CheckSum = [FileCheckSum:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                byte[] fileContent = null;
                if (dataTable.Rows.Count > 0)
                    fileContent = (byte[]) dataTable.Rows[0]["ReducedImageFileContent"];
                return fileContent;
            }
        }


        /// <summary>
        /// Turns a content id into its checksum with a small query so the bytes can come from the
        /// checksum cache; with the cache deactivated it reads the bytes by id directly. Returns
        /// null when the id has no row.
        /// </summary>
        public byte[] GetFileContentUsingFileCache(int fileContentID, bool transaction)
        {
            if (Locator.Resolve<RepositoryStorage>().DeactivateFileCache)
            {
                return GetFileContent(fileContentID, transaction);
            }
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, fileContentID)
            };
            const string sqlStr = @"SELECT CheckSum FROM FileContent WHERE ID = [FileContentID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    string checkSum = Convert.ToString(dataTable.Rows[0]["CheckSum"]);
                    return GetFileContentUsingFileCache(checkSum, transaction);
                }
                return null;
            }
        }

        /// <summary>
        /// Cache-aside read: a hit returns the cached bytes, a miss reads by checksum and stores
        /// the result, null included, before returning it.
        /// </summary>
        public byte[] GetFileContentUsingFileCache(string checksum, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            if (storage.DeactivateFileCache)
            {
                return GetFileContent(checksum, transaction);
            }
            if (storage.FileContentCache.ContainsKey(checksum))
            {
                return storage.FileContentCache.GetItem(checksum);
            }
            var fileContent = GetFileContent(checksum, transaction);
            storage.FileContentCache.Add(checksum, fileContent);
            return fileContent;
        }

        /// <summary>
        /// Returns the id of the first FileContent row with the file's checksum, or -1; the save
        /// methods treat -1 as the signal to insert a new content row.
        /// </summary>
        public int CheckFileContentInDB(File file, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.Checksum)
            };
            const string sqlStr = @"SELECT ID FROM FileContent WHERE CheckSum=[CheckSum:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    return Convert.ToInt32(dataTable.Rows[0]["ID"]);
                }
                return -1;
            }
        }

        /// <summary>
        /// Returns the raw table of file nodes under a parent with their NodeLink.SortNo and
        /// subtype, ordered by SortNo. The DataTable is returned undisposed, so the caller owns it.
        /// </summary>
        public DataTable GetFileNodesWithSortNo(int parentNodeID, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ParentNodeID", OleDbType.Integer, parentNodeID),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int) NodeTypes.File)
            };
            const string sqlStr = @"SELECT NodeLink.SortNo, FileNode.ID AS FileNodeID, FileNode.NodeSubTypeID
            FROM (Node AS ParentNode INNER JOIN NodeLink ON ParentNode.ID = NodeLink.ParentID) INNER JOIN Node AS FileNode ON NodeLink.ChildID = FileNode.ID
            WHERE ParentNode.ID=[ParentNodeID:] AND FileNode.NodeTypeID=[NodeTypeID:] ORDER BY NodeLink.SortNo";
            return ExecuteDBQuery(sqlStr, parameters, transaction);
        }

        /// <summary>
        /// Lists ids of File-type nodes linked under parentID through NodeLink, in database order.
        /// ID is unboxed with a direct int cast, so the column must come back as a 32-bit integer.
        /// </summary>
        public List<int> GetFileNodeIDList(int parentID, bool transaction)
        {
            var result = new List<int>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ParentNodeID", OleDbType.Integer, parentID),
                new OleDatabaseCommandParameter("FileNodeTypeID", OleDbType.Integer, (int)NodeTypes.File)
            };
            const string sqlStr = @"SELECT Node.ID
            FROM Node INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID
            WHERE NodeLink.ParentID=[ParentNodeID:] AND Node.NodeTypeID=[FileNodeTypeID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = dataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    result.Add((int) dataTable.Rows[i]["ID"]);
                }
                return result;
            }
        }

        /// <summary>
        /// Like GetFileList but keyed by a parent through NodeLink, wrapping each file with its
        /// SortNo. The query has no ORDER BY, so the list follows database order, not SortNo. Infos
        /// and LangDepInfos cost two queries per file.
        /// </summary>
        public List<NumberedObject> GetFileListWithSortNo(int parentNodeID, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            var repo = Locator.Resolve<StructureRepository>();
            var fileList = new List<NumberedObject>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNodeTypeID", OleDbType.Integer, (int)NodeTypes.File),
                new OleDatabaseCommandParameter("FileNameTableID", OleDbType.Integer, (int)TableNames.FileName),
                new OleDatabaseCommandParameter("ParentNodeID", OleDbType.Integer, parentNodeID)
            };
            string sqlStr = @"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, FileContent.FileCategory, FileContent.BinaryContent, FileContent.CheckSum, FileNode.NodeSubTypeID, FileNode.Label AS NodeLabel, NodeLink.SortNo, FileNode.ID AS FileNodeID
            FROM (NodeLink INNER JOIN (Node AS FileNode INNER JOIN (Link INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON FileNode.ID = Link.ParentID) ON NodeLink.ChildID = FileNode.ID) INNER JOIN Node AS ParentNode ON NodeLink.ParentID = ParentNode.ID
            WHERE FileNode.NodeTypeID=[FileNodeTypeID:] AND Link.ChildTableNameID=[FileNameTableID:] AND ParentNode.ID=[ParentNodeID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = dataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int sortNo = Convert.ToInt32(dataTable.Rows[i]["SortNo"]);
                    int fileNodeId = Convert.ToInt32(dataTable.Rows[i]["FileNodeID"]);
                    int fileNameId = Convert.ToInt32(dataTable.Rows[i]["FileNameID"]);
                    int fileContentId = Convert.ToInt32(dataTable.Rows[i]["FileContentID"]);
                    string fileName = (string) dataTable.Rows[i]["Label"];
                    int nodeSubType = Convert.ToInt32(dataTable.Rows[i]["NodeSubTypeID"]);
                    int fileCategory;
                    try
                    {
                        fileCategory = Convert.ToInt32(dataTable.Rows[i]["FileCategory"]);
                    }
                    catch
                    {
                        fileCategory = 0; // backward compatibility
                    }
                    byte[] binaryContent = null;
                    // BinaryContent is still in the SELECT, so the blob is fetched even when
                    // ForSearchTableBuilderOnly discards it here.
                    if (!storage.ForSearchTableBuilderOnly)
                    {
                        binaryContent = (byte[]) dataTable.Rows[i]["BinaryContent"];
                    }
                    string checkSum = (string) dataTable.Rows[i]["CheckSum"];
                    var file = new File
                    {
                        FileNameID = fileNameId,
                        FileContentID = fileContentId,
                        FileName = fileName,
                        FileCategory = fileCategory,
                        BinaryContent = binaryContent,
                        Checksum = checkSum,
                        ID = fileNodeId,
                        NodeType = (int) NodeTypes.File,
                        NodeSubType = nodeSubType
                    };
                    file.Infos = repo.GetInformationList(file.ID, transaction);
                    file.LangDepInfos = repo.GetLanguageDependentInformationList(file.ID, 0, transaction);
                    var numberedFile = new NumberedObject {SortNo = sortNo, Content = file};
                    fileList.Add(numberedFile);
                }
                return fileList;
            }
        }

        /// <summary>
        /// Cache-backed variant: reads the rows without bytes through
        /// GetIncompleteFileListWithSortNo and fills each BinaryContent from the checksum cache,
        /// loading and storing on a miss. Files from this path carry Infos but no LangDepInfos,
        /// while the deactivated-cache fallback GetFileListWithSortNo fills both.
        /// </summary>
        public List<NumberedObject> GetFileListWithSortNoUsingCache(int parentNodeID, bool transaction)
        {
            List<NumberedObject> fileList;
            var storage = Locator.Resolve<RepositoryStorage>();
            if (!storage.DeactivateFileCache)
            {
                fileList = GetIncompleteFileListWithSortNo(parentNodeID, transaction);
                for (int i = 0; i < fileList.Count; i++)
                {
                    // Content holds the File created by GetIncompleteFileListWithSortNo, so each
                    // cast to File matches the object put there.
                    if (storage.FileContentCache.ContainsKey(((File) fileList[i].Content).Checksum))
                    {
                        ((File) fileList[i].Content).BinaryContent = storage.FileContentCache.GetItem(((File)fileList[i].Content).Checksum);
                    }
                    else
                    {
                        ((File)fileList[i].Content).BinaryContent = GetFileContent(((File)fileList[i].Content).Checksum, transaction);
                        storage.FileContentCache.Add(((File)fileList[i].Content).Checksum, ((File)fileList[i].Content).BinaryContent);
                    }
                }
            }
            else
            {
                fileList = GetFileListWithSortNo(parentNodeID, transaction);
            }
            return fileList;
        }

        /// <summary>
        /// Same query as GetFileListWithSortNo without BinaryContent; each file gets Infos, while
        /// BinaryContent stays null and LangDepInfos are not loaded.
        /// </summary>
        public List<NumberedObject> GetIncompleteFileListWithSortNo(int parentNodeID, bool transaction)
        {
            var repo = Locator.Resolve<StructureRepository>();
            var fileList = new List<NumberedObject>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNodeTypeID", OleDbType.Integer, (int) NodeTypes.File),
                new OleDatabaseCommandParameter("FileNameTableID", OleDbType.Integer, (int) TableNames.FileName),
                new OleDatabaseCommandParameter("ParentNodeID", OleDbType.Integer, parentNodeID)
            };
            const string sqlStr = @"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, FileContent.FileCategory, FileContent.CheckSum, FileNode.NodeSubTypeID, FileNode.Label AS NodeLabel, NodeLink.SortNo, FileNode.ID AS FileNodeID
            FROM (NodeLink INNER JOIN (Node AS FileNode INNER JOIN (Link INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON FileNode.ID = Link.ParentID) ON NodeLink.ChildID = FileNode.ID) INNER JOIN Node AS ParentNode ON NodeLink.ParentID = ParentNode.ID
            WHERE FileNode.NodeTypeID=[FileNodeTypeID:] AND Link.ChildTableNameID=[FileNameTableID:] AND ParentNode.ID=[ParentNodeID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = dataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int sortNo = Convert.ToInt32(dataTable.Rows[i]["SortNo"]);
                    int fileNodeId = Convert.ToInt32(dataTable.Rows[i]["FileNodeID"]);
                    int fileNameId = Convert.ToInt32(dataTable.Rows[i]["FileNameID"]);
                    int fileContentId = Convert.ToInt32(dataTable.Rows[i]["FileContentID"]);
                    string fileName = (string) dataTable.Rows[i]["Label"];
                    int nodeSubType = Convert.ToInt32(dataTable.Rows[i]["NodeSubTypeID"]);
                    int fileCategory;
                    try
                    {
                        fileCategory = Convert.ToInt32(dataTable.Rows[i]["FileCategory"]);
                    }
                    catch
                    {
                        fileCategory = 0; // backward compatibility
                    }
                    string checkSum = (string) dataTable.Rows[i]["CheckSum"];
                    var file = new File
                    {
                        FileNameID = fileNameId,
                        FileContentID = fileContentId,
                        FileName = fileName,
                        FileCategory = fileCategory,
                        BinaryContent = null,
                        Checksum = checkSum,
                        ID = fileNodeId,
                        NodeType = (int) NodeTypes.File,
                        NodeSubType = nodeSubType
                    };
                    file.Infos = repo.GetInformationList(file.ID, transaction);
                    var numberedFile = new NumberedObject {SortNo = sortNo, Content = file};
                    fileList.Add(numberedFile);
                }
                return fileList;
            }
        }

        /// <summary>
        /// Loads one file node with its bytes, or null when the node is not File-typed or has no
        /// FileName link. Only the first row is used if the node links to several FileName rows,
        /// and LangDepInfos are not loaded.
        /// </summary>
        public File GetFile(int fileNodeID, bool transaction)
        {
            var repo = Locator.Resolve<StructureRepository>();
            File file = null;
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameTableID", OleDbType.Integer, (int)TableNames.FileName),
                new OleDatabaseCommandParameter("FileNodeID", OleDbType.Integer, fileNodeID),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.File)
            };
            const string sqlStr = @"SELECT FileName.ID AS FileNameID, FileName.[Label], FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.[Label] AS NodeLabel, FileContent.FileCategory, FileContent.BinaryContent, FileContent.CheckSum
            FROM (Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND Node.ID=[FileNodeID:] AND Node.NodeTypeID=[NodeTypeID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    int fileNameId = Convert.ToInt32(dataTable.Rows[0]["FileNameID"]);
                    int fileContentId = Convert.ToInt32(dataTable.Rows[0]["FileContentID"]);
                    string fileName = (string) dataTable.Rows[0]["Label"];
                    int nodeSubType = Convert.ToInt32(dataTable.Rows[0]["NodeSubTypeID"]);
                    int fileCategory;
                    try
                    {
                        fileCategory = Convert.ToInt32(dataTable.Rows[0]["FileCategory"]);
                    }
                    catch
                    {
                        fileCategory = 0; // backward compatibility
                    }
                    var binaryContent = (byte[]) dataTable.Rows[0]["BinaryContent"];
                    var checkSum = (string) dataTable.Rows[0]["CheckSum"];
                    file = new File
                    {
                        FileNameID = fileNameId,
                        FileContentID = fileContentId,
                        FileName = fileName,
                        FileCategory = fileCategory,
                        BinaryContent = binaryContent,
                        Checksum = checkSum,
                        ID = fileNodeID,
                        NodeType = (int) NodeTypes.File,
                        NodeSubType = nodeSubType,
                        Infos = repo.GetInformationList(fileNodeID, transaction)
                    };
                }
                return file;
            }
        }

        /// <summary>
        /// With usingCache false, or the cache deactivated, this is the plain GetFile. Otherwise it
        /// takes the content-free record and fills the bytes from the checksum cache, reading by
        /// checksum and storing on a miss; a missing node returns null before the cache is touched.
        /// </summary>
        public File GetFile(int fileNodeID, bool usingCache, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            if (usingCache)
            {
                File file;
                if (!storage.DeactivateFileCache)
                {
                    // GetFileWithoutContent may answer from the in-memory map, so with both caches
                    // warm no FileContent query runs for this file.
                    file = GetFileWithoutContent(fileNodeID, transaction);
                    if (file == null)
                    {
                        return null;
                    }
                    if (storage.FileContentCache.ContainsKey(file.Checksum))
                    {
                        file.BinaryContent = storage.FileContentCache.GetItem(file.Checksum);
                    }
                    else
                    {
                        file.BinaryContent = GetFileContent(file.Checksum, transaction);
                        storage.FileContentCache.Add(file.Checksum, file.BinaryContent);
                    }
                }
                else
                {
                    file = GetFile(fileNodeID, transaction);
                }
                return file;
            }
            return GetFile(fileNodeID, transaction);
        }

        /// <summary>
        /// Returns the content-free record with BinaryContent replaced by the reduced image bytes
        /// of the same FileContent row, read from the database on each call rather than from the
        /// checksum cache.
        /// </summary>
        public File GetReducedImageFile(int fileNodeId, bool usingCache, bool transaction)
        {
            File file = GetFileWithoutContent(fileNodeId, transaction);
            file.BinaryContent = GetReducedFileContent(file.Checksum, transaction);
            return file;
        }

        /// <summary>
        /// Returns one file node without bytes or LangDepInfos, or null when it is not found. With
        /// both catalogue flags set it searches the cached map, by file node id when
        /// UseFileContentTableCacheByFileNodeId is set, otherwise by scanning the top-node lists.
        /// Without those flags it runs a single-node query.
        /// </summary>
        public File GetFileWithoutContent(int fileNodeID, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            var repo = Locator.Resolve<StructureRepository>();
            if (storage.UseCatalogueCache && storage.UseFileContentTableCache)
            {
                FileContentNodeLink file;
                if (storage.UseFileContentTableCacheByFileNodeId)
                {
                    if (!GetFileContentListWithoutContentByFileNodeIdUsingCache(transaction).TryGetValue(fileNodeID, out file))
                    {
                        return null;
                    }
                }
                else
                {
                    // Linear scan over all cached links; a file under several top nodes matches on
                    // its first occurrence in dictionary enumeration order.
                    file =
                        GetFileContentListWithoutContentByTopNodeIdUsingCache(transaction)
                            .Values.SelectMany(x => x)
                            .FirstOrDefault(f => f.FileNodeId == fileNodeID);
                    if (file == null)
                    {
                        return null;
                    }
                }

                // A new File is built from the snapshot on each call, so callers never hold the
                // shared cached FileContent.
                return new File
                       {
                           ID = file.FileNodeId,
                           FileNameID = file.FileContent.FileNameId,
                           FileContentID = file.FileContent.FileContentId,
                           FileName = file.FileContent.FileName,
                           FileCategory = file.FileContent.FileCategory,
                           Checksum = file.FileContent.Checksum,
                           NodeType = (int) NodeTypes.File,
                           NodeSubType = file.FileContent.NodeSubType,
                           Infos = repo.GetInformationList(file.FileNodeId, transaction)
                       };
            }

            File newFile = null;
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameTableID", OleDbType.Integer, (int) TableNames.FileName),
                new OleDatabaseCommandParameter("FileNodeID", OleDbType.Integer, fileNodeID),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int) NodeTypes.File)
            };
            const string sqlStr = @"SELECT FileName.ID AS FileNameID, FileName.[Label], FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.[Label] AS NodeLabel, FileContent.FileCategory, FileContent.CheckSum
            FROM (Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND Node.ID=[FileNodeID:] AND Node.NodeTypeID=[NodeTypeID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    int fileNameId = Convert.ToInt32(dataTable.Rows[0]["FileNameID"]);
                    int fileContentId = Convert.ToInt32(dataTable.Rows[0]["FileContentID"]);
                    string fileName = (string) dataTable.Rows[0]["Label"];
                    int nodeSubType = Convert.ToInt32(dataTable.Rows[0]["NodeSubTypeID"]);
                    int fileCategory;
                    try
                    {
                        fileCategory = Convert.ToInt32(dataTable.Rows[0]["FileCategory"]);
                    }
                    catch
                    {
                        fileCategory = 0; // backward compatibility
                    }
                    var checkSum = (string) dataTable.Rows[0]["CheckSum"];
                    newFile = new File
                    {
                        FileNameID = fileNameId,
                        FileContentID = fileContentId,
                        FileName = fileName,
                        FileCategory = fileCategory,
                        BinaryContent = null,
                        Checksum = checkSum,
                        ID = fileNodeID,
                        NodeType = (int) NodeTypes.File,
                        NodeSubType = nodeSubType,
                        Infos = repo.GetInformationList(fileNodeID, transaction)
                    };
                }
                return newFile;
            }
        }

        /// <summary>
        /// Builds an unsaved File from an existing FileName row: ID -1 makes SaveFile treat it as a
        /// new node, and the subtype comes from the caller because no Node row is read. Its
        /// checksum and label match stored rows, so saving it normally reuses them and adds only
        /// the node. Returns null when the FileName id does not exist.
        /// </summary>
        public File GetNewFileNodeByFileNameID(int fileNameID, NodeSubTypes nodeSubType, bool transaction)
        {
            File file = null;
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameID:", OleDbType.Integer, fileNameID)
            };
            const string sqlStr = @"SELECT FileName.ID AS FileNameID, FileName.[Label], FileContent.ID AS FileContentID, FileContent.FileCategory, FileContent.BinaryContent, FileContent.CheckSum
            FROM FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID
            WHERE FileName.ID = [FileNameID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    int fileNameId = Convert.ToInt32(dataTable.Rows[0]["FileNameID"]);
                    int fileContentId = Convert.ToInt32(dataTable.Rows[0]["FileContentID"]);
                    string fileName = (string) dataTable.Rows[0]["Label"];
                    int fileCategory;
                    try
                    {
                        fileCategory = Convert.ToInt32(dataTable.Rows[0]["FileCategory"]);
                    }
                    catch
                    {
                        fileCategory = 0; // backward compatibility
                    }
                    var binaryContent = (byte[]) dataTable.Rows[0]["BinaryContent"];
                    var checkSum = (string) dataTable.Rows[0]["CheckSum"];
                    file = new File
                    {
                        FileNameID = fileNameId,
                        FileContentID = fileContentId,
                        FileName = fileName,
                        FileCategory = fileCategory,
                        BinaryContent = binaryContent,
                        Checksum = checkSum,
                        ID = -1,
                        NodeType = (int) NodeTypes.File,
                        NodeSubType = (int) nodeSubType
                    };
                }
                return file;
            }
        }

        /// <summary>
        /// Finds a FileName row by exact label and content id, returning its id or -1; both must
        /// match, so a new label or new bytes give a different result.
        /// </summary>
        public int GetFileNameID(string fileName, int fileContentID, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileName", OleDbType.VarWChar, fileName),
                new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, fileContentID)
            };
            const string sqlStr = @"SELECT FileName.ID AS FileNameID
            FROM FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID
            WHERE (((FileName.Label)=[FileName:]) AND ((FileContent.ID)=[FileContentID:]))";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    return Convert.ToInt32(dataTable.Rows[0]["FileNameID"]);
                }
                return -1;
            }
        }

        /// <summary>
        /// Returns every FileName with content id, category and checksum, ordered by category then
        /// label, plus an added Used column counting Link rows that point at each FileName. Counts
        /// come from a second grouped query merged in memory by FileName id; e.g. FileName 7 linked
        /// from three nodes shows Used 3, and an unlinked name shows 0. The table is returned
        /// undisposed.
        /// </summary>
        public DataTable GetFileTable(bool transaction)
        {
            // First() picks one checksum per group; each group holds one FileName and one content
            // row, so this is that content's checksum.
            const string sqlStr1 = @"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, FileContent.FileCategory, First(FileContent.CheckSum) AS CheckSum
                                FROM FileContent INNER JOIN FileName ON FileContent.ID = FileName.FileContentID
                                GROUP BY FileName.ID, FileName.Label, FileContent.ID, FileContent.FileCategory
                                ORDER BY FileContent.FileCategory, FileName.Label;
                                ";
            var result = ExecuteDBQuery(sqlStr1, null, transaction);
            // The column is added before filling, so each row gets a value in the loop below.
            result.Columns.Add("Used", typeof (Int32));
            var paraCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            paraCollection.Add(new OleDatabaseCommandParameter("FileNameTableID", OleDbType.Integer,
                                                               (int) TableNames.FileName));
            // HAVING on ChildTableNameID keeps only links into the FileName table, so each ChildID
            // appears once and dic.Add meets no duplicate key.
            const string sqlStr2 = @"SELECT Link.ChildID, Count(Link.ChildID) AS Used FROM Link
            GROUP BY Link.ChildID, Link.ChildTableNameID
            HAVING Link.ChildTableNameID=[FileNameTableID:]";
            var dic = new Dictionary<uint, uint>();
            using (var dt2 = ExecuteDBQuery(sqlStr2, paraCollection, transaction))
                foreach (DataRow row in dt2.Rows)
                    dic.Add(Convert.ToUInt32(row["ChildID"]), Convert.ToUInt32(row["Used"]));

            for (int i = 0; i < result.Rows.Count; i++)
                if (dic.TryGetValue(Convert.ToUInt32(result.Rows[i]["FileNameID"]), out uint n))
                    result.Rows[i]["Used"] = n;
                else
                    result.Rows[i]["Used"] = 0;

            return result;
        }

        /// <summary>
        /// Saves a FileName and FileContent pair without any node and returns the FileName id. With
        /// update false it only ensures both rows exist, reusing matches. With update true it
        /// treats file.FileNameID and file.FileContentID as the stored pair, resolves the new pair,
        /// moves Link rows from the old name to the new one, and removes rows no longer used.
        /// </summary>
        public int SaveFileWithoutNode(File file, bool update, bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            var repo = Locator.Resolve<StructureRepository>();
            if (!storage.DeactivateFileCache && !storage.FileContentCache.ContainsKey(file.Checksum))
            {
                storage.FileContentCache.Add(file.Checksum, file.BinaryContent);
            }

            if (!update)
            {
                file.FileContentID = CheckFileContentInDB(file, transaction);
                if (file.FileContentID == -1)
                {
                    file.FileContentID = repo.GetNextFreeId(RepositoryTables.FileContent, transaction);
                    var contentParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, file.FileContentID),
                        new OleDatabaseCommandParameter("BinaryContent", OleDbType.Binary, file.BinaryContent),
                        new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.Checksum),
                        new OleDatabaseCommandParameter("FileCategory", OleDbType.Integer, file.FileCategory)
                    };
                    const string contentSqlStr = @"INSERT INTO FileContent (ID, BinaryContent, CheckSum, FileCategory) VALUES ([ID:], [BinaryContent:], [CheckSum:], [FileCategory:])";
                    if (ExecuteDBNonQuery(contentSqlStr, contentParameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }
                file.FileNameID = GetFileNameID(file.FileName, file.FileContentID, transaction);
                if (file.FileNameID == -1) 
                {
                    file.FileNameID = repo.GetNextFreeId(RepositoryTables.FileName, transaction);
                    var nameParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, file.FileNameID),
                        new OleDatabaseCommandParameter("BinaryContent", OleDbType.VarWChar, file.FileName),
                        new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.FileContentID)
                    };
                    const string nameSqlStr = @"INSERT INTO FileName (ID, Label, FileContentID) VALUES ([ID:], [BinaryContent:], [CheckSum:])";
                    if (ExecuteDBNonQuery(nameSqlStr, nameParameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }
                return file.FileNameID;
            }
            else
            {
                // The stored ids are kept before the lookups overwrite them; the comparison and
                // cleanup below need them.
                var oldFileContentID = file.FileContentID;
                file.FileContentID = CheckFileContentInDB(file, transaction);
                if (file.FileContentID == -1)
                {
                    file.FileContentID = repo.GetNextFreeId(RepositoryTables.FileContent, transaction);
                    string sqlUpdateContentStr = @"INSERT INTO FileContent (ID, BinaryContent, CheckSum, FileCategory) VALUES ([ID:], [BinaryContent:], [CheckSum:], [FileCategory:])";
                    var updateContentParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, file.FileContentID),
                        new OleDatabaseCommandParameter("BinaryContent", OleDbType.Binary, file.BinaryContent),
                        new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.Checksum),
                        new OleDatabaseCommandParameter("FileCategory", OleDbType.Integer, file.FileCategory)
                    };
                    if (ExecuteDBNonQuery(sqlUpdateContentStr, updateContentParameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }
                var oldFileNameId = file.FileNameID;
                file.FileNameID = GetFileNameID(file.FileName, file.FileContentID, transaction);
                // Both ids unchanged means label and checksum resolve to the stored rows, e.g.
                // stored name 5 on content 9 resolving back to 5 and 9; nothing is written,
                // RollBackTransaction is called and -2 is returned instead of an id.
                if (file.FileNameID == oldFileNameId && file.FileContentID == oldFileContentID)
                {
                    RollBackTransaction();
                    return -2;
                }
                
                    // A new FileName row is inserted only when none has the new label under the
                    // resolved content; otherwise the existing row is reused and the old one is
                    // merged into it below.
                    if (file.FileNameID == -1)
                    {
                        file.FileNameID = repo.GetNextFreeId(RepositoryTables.FileName, transaction);
                        string sqlUpdateNameStr = @"INSERT INTO FileName (ID, Label, FileContentID) VALUES ([ID:], [BinaryContent:], [CheckSum:])";
                        var updateNameParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, file.FileNameID),
                        new OleDatabaseCommandParameter("BinaryContent", OleDbType.VarWChar, file.FileName),
                        new OleDatabaseCommandParameter("CheckSum", OleDbType.VarWChar, file.FileContentID)
                    };
                        if (ExecuteDBNonQuery(sqlUpdateNameStr, updateNameParameters, transaction) != 1)
                        {
                            throw new Exception();
                        }
                    }
                    // Example: stored name 5 on content 9, new label with the same bytes. Content
                    // resolves to 9, no name with the new label exists on 9, so a row such as 12
                    // is inserted, every Link to 5 is repointed to 12, and row 5 is deleted. The
                    // UPDATE and DELETE here do not check affected row counts.
                    if (oldFileNameId != -1)
                    {
                        string sqlReplaceStr =
                            @"UPDATE Link SET ChildID=[NewChildID:] WHERE ChildTableNameID=[ChildTableNameID:] AND ChildID=[ChildID:]";
                        var replaceParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("NewChildID", OleDbType.Integer, file.FileNameID),
                        new OleDatabaseCommandParameter("ChildTableNameID", OleDbType.Integer,
                                                        (int) TableNames.FileName),
                        new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, oldFileNameId)
                    };
                        ExecuteDBNonQuery(sqlReplaceStr, replaceParameters, transaction);

                        // Remove old FileName if is no longer linked to other file content
                        // or is overwritten by new file name wich exists already in the database.
                        string sqlDeleteStr = @"DELETE FileName.* FROM FileName WHERE ID=[OldFileNameID:]";
                        var deleteParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("OldFileNameID", OleDbType.Integer, oldFileNameId)
                    };
                        ExecuteDBNonQuery(sqlDeleteStr, deleteParameters, transaction);
                    }


                // The LEFT JOIN count ignores the null side, so a content with no names yields 0
                // and is deleted. used starts at 1, so a content id with no row at all is left
                // alone; in the example above content 9 is still used by name 12 and is kept.
                if (oldFileContentID != -1)
                {
                    int used = 1;
                    const string sqlContentStr = @"SELECT FileContent.ID, Count(FileName.ID) AS Used FROM FileContent LEFT JOIN FileName ON FileContent.ID = FileName.FileContentID
                    GROUP BY FileContent.ID HAVING FileContent.ID=[FileContentID:]";
                    var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, oldFileContentID)
                    };
                    using (var dataTable = ExecuteDBQuery(sqlContentStr, parameters, transaction))
                    {
                        if (dataTable.Rows.Count > 0)
                        {
                            used = Convert.ToInt32(dataTable.Rows[0]["Used"]);
                        }
                        // Old FileContent is not linked to any other FileName. It is save to delete it. 
                        if (used == 0)
                        {
                            const string sqlDeleteContentStr = @"DELETE FileContent.* FROM FileContent WHERE FileContent.ID=[FileContentID:]";
                            var contentParameters =
                                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                {
                                    new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, oldFileContentID)
                                };
                            // The delete must hit exactly one row or a bare Exception is thrown,
                            // after the Link and FileName changes above have already run in this
                            // call.
                            if (ExecuteDBNonQuery(sqlDeleteContentStr, contentParameters, transaction) != 1)
                            {
                                throw new Exception();
                            }
                        }
                    }
                }
                return file.FileNameID;
            }
        }

        /// <summary>
        /// Deletes one FileName row, optionally the Link rows pointing at it, then its FileContent
        /// once no other FileName uses it. Node rows that linked to the name are not deleted. If
        /// the FileName id does not exist, fileContentId stays -1 for the count query.
        /// </summary>
        public void DeleteFile(int fileNameID, bool withTopLinks, bool transaction)
        {
            int fileContentId = -1;
            string sqlStr = @"SELECT FileName.FileContentID FROM FileName WHERE FileName.ID=[FileNameID:]";
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameID", OleDbType.Integer, fileNameID)
            };
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    fileContentId = Convert.ToInt32(dataTable.Rows[0]["FileContentID"]);
                }
            }
            // The FileName row is removed before counting, so the count below no longer includes
            // it; a content shared by two names drops from 2 to 1 and is kept.
            sqlStr = @"DELETE FileName.* FROM FileName WHERE FileName.ID=[FileNameID:]";
            var nameParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameID", OleDbType.Integer, fileNameID)
            };
            ExecuteDBNonQuery(sqlStr, nameParameters, transaction);
            if (withTopLinks)
            {
                // Links are matched by child id together with the FileName table id, so links into
                // other tables with the same child id stay.
                sqlStr = @"DELETE FROM Link WHERE ChildID=[ChildID:] AND ChildTableNameID=[TableNameID:]";
                var linkParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, fileNameID),
                    new OleDatabaseCommandParameter("TableNameID", OleDbType.Integer, (int) TableNames.FileName)
                };
                ExecuteDBNonQuery(sqlStr, linkParameters, transaction);
            }
            // Remove old FileContent if is no longer linked to other FileName
            int cnt = 1;
            // Count(FileName.ID) over the LEFT JOIN is 0 for a content with no names left, and cnt
            // keeps its starting value of 1 when no group comes back, so only a confirmed zero
            // deletes the content.
            sqlStr = @"SELECT FileContent.ID, Count(FileName.ID) AS Used FROM FileContent LEFT JOIN FileName ON FileContent.ID = FileName.FileContentID
                GROUP BY FileContent.ID HAVING FileContent.ID=[FileContentID:]";
            var contentParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, fileContentId)
            };
            using (var dataTable = ExecuteDBQuery(sqlStr, contentParameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    cnt = Convert.ToInt32(dataTable.Rows[0]["Used"]);
                }
            }
            if (cnt == 0)
            {
                sqlStr = @"DELETE FileContent.* FROM FileContent WHERE FileContent.ID=[FileContentID:]";
                var deleteParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, fileContentId)
                };
                if (ExecuteDBNonQuery(sqlStr, deleteParameters, transaction) != 1)
                {
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Decodes the content bytes into an Image, or returns null when the id has no row. The
        /// MemoryStream is left open; Image.FromStream requires its stream to remain open for the
        /// lifetime of the image, and it throws ArgumentException on data that is not a valid
        /// image.
        /// </summary>
        public Image GetPicture(int fileContentID, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, fileContentID)
            };
            const string sqlStr = @"SELECT BinaryContent FROM FileContent WHERE ID=[FileContentID:]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                byte[] binaryContent;
                if (dataTable.Rows.Count > 0)
                {
                    binaryContent = (byte[]) dataTable.Rows[0]["BinaryContent"];
                }
                else
                {
                    return null;
                }
                var ms = new MemoryStream(binaryContent);
                return Image.FromStream(ms);
            }
        }

        /// <summary>
        /// Lists every FileName whose content has the Picture category, sorted by label, as Items
        /// of FileName id, label and content id; the first Item argument is the FileName id
        /// although the local is named fileNodeId. Gives the same rows as GetFileItemList with
        /// FileCategories.Picture.
        /// </summary>
        public List<Item> GetPictureList(bool transaction)
        {
            var result = new List<Item>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FC", OleDbType.Integer, (int) FileCategories.Picture)
            };
            const string sqlStr = @"SELECT [FileName].[Label], [FileName].[ID] AS [FileNameID], [FileContent].[ID] AS [FCID] FROM [FileName] INNER JOIN [FileContent] ON [FileName].[FileContentID] = [FileContent].[ID] WHERE [FileContent].[FileCategory]=[FC:] ORDER BY [FileName].[Label]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = dataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int fileNodeId = Convert.ToInt32(dataTable.Rows[i]["FileNameID"]);
                    string fileName = (string) dataTable.Rows[i]["Label"];
                    int fileContentId = Convert.ToInt32(dataTable.Rows[i]["FCID"]);
                    Item item = new Item(fileNodeId, fileName, fileContentId);
                    result.Add(item);
                }
                return result;
            }
        }

        /// <summary>
        /// Same query as GetPictureList with the category chosen by the caller; FileName rows that
        /// share one content row each give their own Item.
        /// </summary>
        public List<Item> GetFileItemList(FileCategories fileCategory, bool transaction)
        {
            List<Item> result = new List<Item>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FC", OleDbType.Integer, (int) fileCategory)
            };
            const string sqlStr = @"SELECT [FileName].[Label], [FileName].[ID] AS [FileNameID], [FileContent].[ID] AS [FCID] FROM [FileName] INNER JOIN [FileContent] ON [FileName].[FileContentID] = [FileContent].[ID] WHERE [FileContent].[FileCategory]=[FC:] ORDER BY [FileName].[Label]";
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                int cnt = dataTable.Rows.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int fileNodeId = Convert.ToInt32(dataTable.Rows[i]["FileNameID"]);
                    string fileName = (string) dataTable.Rows[i]["Label"];
                    int fileContentId = Convert.ToInt32(dataTable.Rows[i]["FCID"]);
                    Item item = new Item(fileNodeId, fileName, fileContentId);
                    result.Add(item);
                }
                return result;
            }
        }

        /// <summary>
        /// Stores reduced image bytes on the FileContent row behind a FileName id, which
        /// GetReducedFileContent later reads by checksum. Content rows are shared, so every
        /// FileName pointing at that content sees the new reduced bytes. A missing FileName or a
        /// content id of zero or below skips the update without error.
        /// </summary>
        public void SaveReducedImageFileContent(int fileId, byte[] binaryContent, bool transaction)
        {
            int fileContentId = -1;
            string sqlStr = @"SELECT FileName.FileContentID FROM FileName WHERE FileName.ID=[FileNameID:]";
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("FileNameID", OleDbType.Integer, fileId)
            };
            using (var dataTable = ExecuteDBQuery(sqlStr, parameters, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    fileContentId = Convert.ToInt32(dataTable.Rows[0]["FileContentID"]);
                }
                if (fileContentId > 0)
                {
                    const string sqlUpdateStr = @"UPDATE FileContent SET ReducedImageFileContent=[ReducedContent:] WHERE ID=[FileContentID:]";
                    var updateParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    var contentParameter = new OleDatabaseCommandParameter("ReducedContent", OleDbType.Binary, binaryContent);
                    var contentIdParameter = new OleDatabaseCommandParameter("FileContentID", OleDbType.Integer, fileContentId);
                    updateParameters.Add(contentParameter);
                    updateParameters.Add(contentIdParameter);
                    // The update must affect exactly one row, otherwise a bare Exception is
                    // thrown.
                    if (ExecuteDBNonQuery(sqlUpdateStr, updateParameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }
            }
        }
    }
}
