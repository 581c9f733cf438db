/*
 * Reads, saves and deletes group nodes and the content linked to them, using OleDb queries and the
 * StructureRepository and FileRepository helpers. A group is a Node of type Group with a subtype,
 * and its information items, language-dependent texts and files hang off it through link rows that
 * carry a sort number. SaveGroup and DeleteGroup run their steps inside one transaction on this
 * repository. On any exception they roll back and return -1 or false. The read methods choose
 * between direct queries and cached paths using RepositoryStorage flags: UseCatalogueCache turns
 * on the object cache in GetGroup, and UseFileContentCache selects the cached file list, which the
 * two UsingFileCache methods switch on for the length of one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.Repositories
{
    /// <summary>
    /// Each group is a Node row whose NodeTypeID is Group and whose NodeSubTypeID is the value the
    /// list methods filter on; its contents are read and written through link rows rather than
    /// columns on the node.
    /// </summary>
    internal class GroupRepository : DataRepository
    {
        /// <summary>
        /// The DBI goes to DataRepository, which supplies ExecuteDBQuery and the Begin/End/RollBack
        /// transaction calls used below.
        /// </summary>
        public GroupRepository(DBI dbi) : base(dbi) { }

        /// <summary>
        /// Gets all group assignments
        /// </summary>
        public List<LanguageDependentInformation> GetGroupAssignmentList(int langID, int groupID, bool transaction)
        {
            // Produces one entry per pair of group node and matching text, so a group with two
            // dial-defined TextOnly texts in langID yields two entries with the same node ID.
            List<LanguageDependentInformation> list = new List<LanguageDependentInformation>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            // Each parameter is bound by name to a [Name:] placeholder in the query text, so these
            // names must match the placeholders exactly.
            parameters.Add(new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, ((int)StructureEnums.NodeType.Group)));
            parameters.Add(new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, groupID));
            parameters.Add(new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID));
            parameters.Add(new OleDatabaseCommandParameter("LDIType", OleDbType.Integer, ((int)StructureEnums.LanguageDependentInformationType.TextOnly)));
            // The inner join on NodeLink drops any group node that has no parent link. Used counts
            // the node's parent links minus one: a node linked from three parents gives Used = 2.
            // Content is cut to its first 65000 characters by Left, and the filters sit in HAVING
            // because they reference grouped columns.
            using (DataTable dt = ExecuteDBQuery(@"SELECT Node.ID AS NodeID, LanguageDependentInfo.ID AS LangDepInfoID, Left(LanguageDependentInfo.Content,65000) AS Content, Count(NodeLink.ParentID)-1 AS Used
            FROM ((LanguageDependentInfoLink INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID
            GROUP BY Node.ID, LanguageDependentInfo.ID, Left(LanguageDependentInfo.Content,65000), Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageID, LanguageDependentInfo.LanguageDependentInfoTypeID
            HAVING ((Node.NodeTypeID=[NodeTypeID:]) AND (Node.NodeSubTypeID=[NodeSubTypeID:]) AND (LanguageDependentInfo.DialDefined=1) AND (LanguageDependentInfo.LanguageID=[LangID:]) AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDIType:])", parameters, transaction))
            {
                // The row count is read once into ende; the table is not changed inside the loop.
                for (int cnt = 0, ende = dt.Rows.Count; cnt < ende; cnt++)
                {
                    // Convert.ToInt32 accepts whatever numeric type the provider returns for the
                    // ID columns.
                    int langDepInfoID = Convert.ToInt32(dt.Rows[cnt]["LangDepInfoID"]);
                    string content = (string)dt.Rows[cnt]["Content"];
                    int nodeID = Convert.ToInt32(dt.Rows[cnt]["NodeID"]);

                    // Tag holds nodeID and subtype in this order; GetIncompleteGroupList reads
                    // index 0 as the group ID and index 1 as NodeSubType. The query only returns
                    // nodes whose NodeSubTypeID equals groupID, so groupID is the row's subtype.
                    LanguageDependentInformation langDepInfo = new LanguageDependentInformation()
                    {
                        ID = langDepInfoID,
                        Content = content,
                        LangID = langID,
                        InformationTypeID = ((int)StructureEnums.LanguageDependentInformationType.TextOnly),
                        DialDefined = 1,
                        Tag = new int[] { nodeID, groupID },
                    };
                    list.Add(langDepInfo);
                }
                return list;
            }
        }


        public int SaveGroup(Group groupItem, bool newGroup)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // Only an empty string is replaced with a fresh GUID; a null UpdateGUID is left as it
            // is.
            if (groupItem.UpdateGUID == string.Empty) groupItem.UpdateGUID = Guid.NewGuid().ToString();
            int nodeID;
            // A new group gets a freshly created node. An existing group keeps groupItem.ID, has
            // its file nodes and content links deleted, and is then rebuilt from ContentList.
            if (newGroup == true)
            {
                // Every repository call below passes true for its transaction flag, so that any
                // exception in the try block undoes all the work through the catch.
                BeginTransaction();
                try
                {
                    // Scans for the first dial-defined information of type
                    // ImportSchnittstelleAuswahlDefinition and stops there either way. Only the
                    // first such item is looked at.
                    foreach (NumberedObject item in groupItem.ContentList)
                    {
                        Information guidInformation = item.Content as Information;
                        if (guidInformation != null && guidInformation.DialDefined == 1 && guidInformation.InformationTypeID == (int)StructureEnums.InformationType.ImportSchnittstelleAuswahlDefinition)
                        {
                            // If CheckInformationInDB returns -1 the content is left as it is;
                            // otherwise the item gets a new GUID as its Content, so that the
                            // lookup below no longer matches the existing row and a new
                            // information row is saved.
                            if (structureRepository.CheckInformationInDB(guidInformation, true) == -1) break;
                            guidInformation.Content = Guid.NewGuid().ToString();
                            break;
                        }
                    }
                    // A -1 node ID is turned into an exception so the catch rolls back and
                    // SaveGroup returns -1.
                    nodeID = structureRepository.CreateNewNode(((int)StructureEnums.NodeType.Group), groupItem.NodeSubType, string.Empty, true);
                    if (nodeID == -1) throw new Exception();
                    // Links the new node under the Catalogue node value, passing the parent first,
                    // the same argument order used for files further down.
                    structureRepository.CreateLink(((int)StructureEnums.NodeType.Catalogue), StructureEnums.TableNames.Node, nodeID, StructureEnums.TableNames.Node);
                    // The type checks run in a fixed order: plain information, then
                    // language-dependent information, then File. Anything else throws, and one
                    // unknown item aborts and rolls back the whole save.
                    foreach (NumberedObject itemObject in groupItem.ContentList)
                    {
                        int sortNo = itemObject.SortNo;

                        Information information = itemObject.Content as Information;
                        // Language-dependent items are excluded here so that they reach their own
                        // branch below.
                        if (information != null && !(information is LanguageDependentInformation))
                        {
                            // An equal information row already in the database is reused by ID and
                            // only linked; a new row is saved only when the lookup returns -1.
                            int informationID = structureRepository.CheckInformationInDB(information, true);
                            if (informationID == -1)
                            {
                                // The new row takes the next free ID from the Information table
                                // before saving, and that ID is written back into the caller's
                                // object.
                                int nextFreeID = structureRepository.GetNextFreeId("Information", true);
                                information.ID = nextFreeID;
                                structureRepository.SaveInformation(information);
                                structureRepository.CreateLinkIfNotExists(nodeID, StructureEnums.TableNames.Node, information.ID, StructureEnums.TableNames.Information, sortNo);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(nodeID, StructureEnums.TableNames.Node, informationID, StructureEnums.TableNames.Information, sortNo);
                            }
                            continue;
                        }

                        LanguageDependentInformation langDepInformation = itemObject.Content as LanguageDependentInformation;
                        if (langDepInformation != null)
                        {
                            // Blank or whitespace TypeName becomes "0" before the lookup, so the
                            // check and the link both use the same value.
                            if (string.IsNullOrWhiteSpace(langDepInformation.TypeName))
                                langDepInformation.TypeName = "0"; // ID of undefined information

                            int informationID = structureRepository.CheckLanguageDependentInformationInDB(langDepInformation, true);
                            if (informationID == -1)
                            {
                                int nextFreeID = structureRepository.GetNextFreeId("LanguageDependentInfo", true);
                                langDepInformation.ID = nextFreeID;
                                structureRepository.SaveLanguageDependentInformation(langDepInformation);
                                // For language-dependent links the TypeName travels with the link,
                                // in addition to the sort number.
                                structureRepository.CreateLinkIfNotExists(nodeID, StructureEnums.TableNames.Node, langDepInformation.ID, StructureEnums.TableNames.LanguageDependentInfo, sortNo, langDepInformation.TypeName);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(nodeID, StructureEnums.TableNames.Node, informationID, StructureEnums.TableNames.LanguageDependentInfo, sortNo, langDepInformation.TypeName);
                            }
                            continue;
                        }

                        File file = itemObject.Content as File;
                        if (file != null)
                        {
                            // A failed file save (-1) throws, which rolls back the node and every
                            // link created so far.
                            int fileID = fileRepository.SaveFile(file, true);
                            if (fileID == -1) throw new Exception("File not saved");
                            // The file is linked as a Node child of the group, carrying the item's
                            // sort number.
                            structureRepository.CreateLink(nodeID, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node, sortNo);
                            continue;
                        }

                        throw new Exception("Type unknown");
                    }
                    // Commit happens only after every content item has been stored and linked.
                    EndTransaction();
                    return nodeID;
                }
                catch
                {
                    // Every exception ends here, including the ones thrown deliberately above; the
                    // caller sees only -1, not the message.
                    RollBackTransaction();
                    return -1;
                }
            }
            else
            {
                // The update path does not run the GUID renewal loop, so import selection
                // definitions keep their Content when an existing group is saved.
                BeginTransaction();
                try
                {
                    //Loeschen der Inhalte
                    foreach (int fileNodeID in fileRepository.GetFileNodeIDList(groupItem.ID, true))
                    {
                        // Each file node of the group is stripped of its links, info links, text
                        // links and node links before the node itself is deleted. The files are
                        // saved again from ContentList below.
                        structureRepository.DeleteLinks(fileNodeID, true);
                        structureRepository.DeleteAllInfoLinks(fileNodeID, true);
                        structureRepository.DeleteAllLangDepInfoLinks(fileNodeID, true);
                        structureRepository.DeleteAllNodeLinks(fileNodeID, true);
                        structureRepository.DeleteNode(fileNodeID, true);
                    }

                    // Clears the group's own info, text and node links; the group node row and its
                    // ID stay, and the loop below re-adds links in ContentList order.
                    structureRepository.DeleteAllInfoLinks(groupItem.ID, true);
                    structureRepository.DeleteAllLangDepInfoLinks(groupItem.ID, true);
                    structureRepository.DeleteAllNodeLinks(groupItem.ID, true);
                    //Knoten ist schon da
                    //Dann die neuen Inhalte speichern
                    nodeID = groupItem.ID;
                    // Same dispatch as in the new-group path: reuse matching rows, otherwise
                    // allocate an ID and save, then link with the item's sort number.
                    foreach (NumberedObject itemObject in groupItem.ContentList)
                    {
                        int sortNo = itemObject.SortNo;
                        Information information = itemObject.Content as Information;
                        if (information != null && !(information is LanguageDependentInformation))
                        {
                            int informationID = structureRepository.CheckInformationInDB(information, true);
                            if (informationID == -1)
                            {
                                int nextFreeID = structureRepository.GetNextFreeId("Information", true);
                                information.ID = nextFreeID;
                                structureRepository.SaveInformation(information);
                                structureRepository.CreateLinkIfNotExists(nodeID, StructureEnums.TableNames.Node, information.ID, StructureEnums.TableNames.Information, sortNo);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(nodeID, StructureEnums.TableNames.Node, informationID, StructureEnums.TableNames.Information, sortNo);
                            }
                            continue;
                        }

                        LanguageDependentInformation langDepInformation = itemObject.Content as LanguageDependentInformation;
                        if (langDepInformation != null)
                        {
                            if (string.IsNullOrWhiteSpace(langDepInformation.TypeName))
                                langDepInformation.TypeName = "0"; // ID of undefined information

                            int informationID = structureRepository.CheckLanguageDependentInformationInDB(langDepInformation, true);
                            if (informationID == -1)
                            {
                                int nextFreeID = structureRepository.GetNextFreeId("LanguageDependentInfo", true);
                                langDepInformation.ID = nextFreeID;
                                structureRepository.SaveLanguageDependentInformation(langDepInformation);
                                structureRepository.CreateLinkIfNotExists(nodeID, StructureEnums.TableNames.Node, langDepInformation.ID, StructureEnums.TableNames.LanguageDependentInfo, sortNo, langDepInformation.TypeName);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(nodeID, StructureEnums.TableNames.Node, informationID, StructureEnums.TableNames.LanguageDependentInfo, sortNo, langDepInformation.TypeName);
                            }
                            continue;
                        }

                        File file = itemObject.Content as File;
                        if (file != null)
                        {
                            // The ID is reset to -1 before saving, because the file nodes this
                            // group had were deleted at the start of the update.
                            file.ID = -1;
                            int fileID = fileRepository.SaveFile(file, true);
                            if (fileID == -1) throw new Exception("File not saved");
                            structureRepository.CreateLink(nodeID, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node, sortNo);
                            continue;
                        }

                        // An item of any other type throws and rolls back the deletions above as
                        // well, leaving the group as it was.
                        throw new Exception("Type unknown");
                    }
                    EndTransaction();
                    return nodeID;
                }
                catch
                {
                    // The caller gets -1 and the group keeps its previous content because the
                    // deletions are rolled back too.
                    RollBackTransaction();
                    return -1;
                }
            }
        }

        /// <summary>
        /// Gruppe komplett löschen.
        /// Zuerst alle Inhalte: Datei; Info; LangDepInfo dann die Gruppe selbst
        /// </summary>
        public bool DeleteGroup(int nodeID, bool removeLinks)
        {
            // Removes the group node, its sub-nodes and its links in one transaction; any
            // exception rolls everything back and returns false.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            BeginTransaction();
            try
            {
                // Sub-nodes and the node's own links, node links, info links and text links are
                // removed before the node row itself.
                structureRepository.DeleteSubNodes(nodeID, true);
                structureRepository.DeleteLinks(nodeID, true);
                structureRepository.DeleteAllNodeLinks(nodeID, true);
                structureRepository.DeleteAllInfoLinks(nodeID, true);
                structureRepository.DeleteAllLangDepInfoLinks(nodeID, true);

                // Links of File sub-nodes found under the group are deleted one by one.
                foreach (Node subNode in structureRepository.GetSubNodesInternalFastUnordered(nodeID, ((int)StructureEnums.TableNames.Node), (int)StructureEnums.NodeType.File, true))
                {
                    structureRepository.DeleteLinks(subNode.Id, true);
                }

                // After the node row, the link to it from the Catalogue node value is removed.
                structureRepository.DeleteNode(nodeID, true);
                structureRepository.DeleteLink(((int)StructureEnums.NodeType.Catalogue), nodeID, StructureEnums.TableNames.Node, true);
                // Only when removeLinks is true are the node links referring to this node also
                // removed.
                if (removeLinks)
                {
                    structureRepository.DeleteNodeLinks(nodeID, true);
                }
                EndTransaction();
                return true;
            }
            catch
            {
                // A false result means nothing of the group was deleted, since all steps shared
                // the rolled-back transaction.
                RollBackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Liefert alle Gruppen inkl. Titel in der entsprechenden Sprache
        /// </summary>
        public DataTable GetGroupTable(int groupID, int langID, bool transaction)
        {
            // Returns the DataTable directly, so the caller owns it and disposes it; nothing here
            // wraps it in using.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)StructureEnums.NodeType.Group));
            parameters.Add(new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, groupID));
            parameters.Add(new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID));
            // InfoType restricts the joined information to SortNo entries, whose NumericContent
            // becomes the SortNo column.
            parameters.Add(new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, (int)StructureEnums.InformationType.SortNo));
            parameters.Add(new OleDatabaseCommandParameter("LDIType", OleDbType.Integer, ((int)StructureEnums.LanguageDependentInformationType.TextOnly)));

            // The LEFT JOIN lets a group without any information link through with a null SortNo.
            // Joined information of another type or not dial-defined fails HAVING and drops that
            // row, so a group whose only information links are of other types is left out. Used is
            // the parent link count minus one, as in GetGroupAssignmentList.
            return ExecuteDBQuery(
            @"SELECT Node.ID AS NodeID, LanguageDependentInfo.ID AS LangDepInfoID, Left(LanguageDependentInfo.Content,65000) AS Content, Count(NodeLink.ParentID)-1 AS Used, Information.NumericContent AS SortNo
            FROM (((LanguageDependentInfoLink INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID) LEFT JOIN (InformationLink LEFT JOIN Information ON Information.ID = InformationLink.ChildID) ON Node.ID = InformationLink.ParentID
            GROUP BY Node.ID, LanguageDependentInfo.ID, Left(LanguageDependentInfo.Content,65000), Information.NumericContent, Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageID, Information.DialDefined, Information.InformationTypeID, LanguageDependentInfo.LanguageDependentInfoTypeID
            HAVING (((Node.NodeTypeID)=[NodeTypeID:]) AND ((Node.NodeSubTypeID)=[NodeSubTypeID:]) AND ((LanguageDependentInfo.DialDefined)=1) AND ((LanguageDependentInfo.LanguageID)=[LangID:]) AND ((Information.DialDefined)=1 Or (Information.DialDefined) Is Null) AND ((Information.InformationTypeID)=[InfoType:] OR (Information.InformationTypeID) Is Null) AND ((LanguageDependentInfo.LanguageDependentInfoTypeID)=[LDIType:]));"
            , parameters, transaction);
        }


        /// <summary>
        /// Gibt alle Groups auf einem der Nodes zurück
        /// </summary>
        public List<Group> GetNodeGroupList(int nodeID, int langID, bool transaction)
        {
            // Three modes, checked in order: ForUldUsageOnly returns an empty list; with both the
            // catalogue and node caches on, the group child nodes come from
            // StructureRepository.GetSubNodes; otherwise they come from the NodeLink query below.
            RepositoryStorage repoStore = Locator.Resolve<RepositoryStorage>();
            if(repoStore.ForUldUsageOnly)
            {
                return new List<Group>();
            }
            else if(repoStore.UseCatalogueCache && repoStore.UseNodeCache)
            {
                // Each group node is loaded through GetGroupByGroupNodeId, so the file-cache flag
                // decides how its files are read.
                List<Node> groupNodes = Locator.Resolve<StructureRepository>().GetSubNodes(nodeID, (int)StructureEnums.NodeType.Group, transaction);
                List<Group> groups = new List<Group>(groupNodes.Count);
                for(int i = 0; i < groupNodes.Count; i++)
                {
                    groups.Add(GetGroupByGroupNodeId(groupNodes[i].Id, langID, transaction));
                }
                return groups;
            }
            else
            {
                List<Group> list = new List<Group>();
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                parameters.Add(new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID));
                parameters.Add(new OleDatabaseCommandParameter("NodeTypeGroup", OleDbType.Integer, (int)StructureEnums.NodeType.Group));

                // Selects direct children of nodeID whose node type is Group; deeper descendants
                // are not included.
                using (DataTable dt = ExecuteDBQuery(
                    @"SELECT GroupNode.ID AS GroupNodeID
            FROM (Node INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID) INNER JOIN Node AS GroupNode ON NodeLink.ChildID = GroupNode.ID
            WHERE Node.ID=[NodeID:] AND GroupNode.NodeTypeID=[NodeTypeGroup:]"
                    , parameters
                    , transaction))
                {
                    for (int cnt = 0, ende = dt.Rows.Count; cnt < ende; cnt++)
                    {
                        int groupNodeID = Convert.ToInt32(dt.Rows[cnt]["GroupNodeID"]);
                        Group group = GetGroupByGroupNodeId(groupNodeID, langID, transaction);
                        list.Add(group);
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// Dispatches on UseFileContentCache: when set, loads through GetGroupUsingFileCache,
        /// otherwise through GetGroup.
        /// </summary>
        private Group GetGroupByGroupNodeId(int groupId, int langId, bool transaction)
        {
            RepositoryStorage repoStore = Locator.Resolve<RepositoryStorage>();
            if(repoStore.UseFileContentCache)
            {
                return GetGroupUsingFileCache(groupId, langId, transaction);
            }
            else
            {
                return GetGroup(groupId, langId, transaction);
            }
            
        }




        /// <summary>
        /// Lädt alle Gruppen, die von einem bestimmten Gruppentyp (=SubNodeType) sind
        /// </summary>
        public List<Group> GetGroupList(int groupSubTypeID, int langID, bool transaction)
        {
            // Loads every node of type Group with the given subtype, each fully through GetGroup
            // or its file-cache variant, one query per group on top of the ID query.
            RepositoryStorage repoStore = Locator.Resolve<RepositoryStorage>();
            List<Group> list = new List<Group>();
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)StructureEnums.NodeType.Group));
            parameters.Add(new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, groupSubTypeID));

            using (DataTable dt = ExecuteDBQuery(
                  @"SELECT Node.ID FROM Node
            WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]"
                , parameters
                , transaction))
            {
                for (int cnt = 0, ende = dt.Rows.Count; cnt < ende; cnt++)
                {
                    int nodeID = Convert.ToInt32(dt.Rows[cnt]["ID"]);
                    Group group;
                    // The flag is read for every row, so a change of UseFileContentCache during
                    // the loop affects the following groups.
                    if (!repoStore.UseFileContentCache)
                    {
                        group = GetGroup(nodeID, langID, transaction);
                    }
                    else
                    {
                        group = GetGroupUsingFileCache(nodeID, langID, transaction);
                    }
                    list.Add(group);
                }
                return list;
            }
        }

        /// <summary>
        /// Liefert eine Liste von Groups, die nicht alle Informationen enthalten (Nameder Group, SubType).
        /// Create Date: 2011-12-06
        /// </summary>
        public List<Group> GetIncompleteGroupList(int groupSubTypeID, int langID, bool transaction)
        {
            // Builds light Group objects from GetGroupAssignmentList without loading files or
            // information; each holds one text only.
            List<Group> list = new List<Group>();
            List<LanguageDependentInformation> incompleteGroups = GetGroupAssignmentList(langID, groupSubTypeID, transaction);
            foreach (LanguageDependentInformation inf in incompleteGroups)
            {
                // ID and NodeSubType are unpacked from the two-element Tag array that
                // GetGroupAssignmentList fills.
                Group gr = new Group()
                {
                    ID = ((int[])inf.Tag)[0],
                    NodeSubType = ((int[])inf.Tag)[1],
                };
                // The single text gets sort number 0, and NodeType is left at its default.
                NumberedObject numInfo = new NumberedObject() { Content = inf, SortNo = 0 };
                gr.ContentList.Add(numInfo);

                list.Add(gr);
            }
            return list;
        }
        /// <summary>
        /// Waehrend der Ausgabe sollen alle groups ueber einmal aus dem file-cache geholt werden.
        /// </summary>
        public List<Group> GetGroupListUsingFileCache(int groupSubTypeID, int langID, bool transaction)
        {
            // The file-cache flag is shared state on RepositoryStorage. It is set for the duration
            // of the GetGroupList call and then restored to its previous value, so other code
            // reading the flag during the call sees true.
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();
            bool oldVal = rs.UseFileContentCache;
            rs.UseFileContentCache = true;
            List<Group> gs = GetGroupList(groupSubTypeID, langID, transaction);
            rs.UseFileContentCache = oldVal;
            return gs;
        }

        /// <summary>
        /// Gruppe mit allen Inhalten holen
        /// </summary>
        public Group GetGroup(int groupNodeID, int langID, bool transaction)
        {
            // For example, node 12 in language 1 gives the key "group_12_1". The key does not
            // include the file-cache flag, so a cached group is returned whichever file source the
            // caller asked for.
            string key = "group_" + groupNodeID.ToString() + "_" + langID.ToString();
            RepositoryStorage repoStore = Locator.Resolve<RepositoryStorage>();
            object cachedGroup;
            // The cache key holds the node ID and the language ID. Stats slot 0 counts cache hits and slot 1
            // counts groups added.
            if (repoStore.UseCatalogueCache && repoStore.ObjectCache.TryGetItem(key, out cachedGroup))
            {
                Group loaded = (Group)cachedGroup;
                repoStore.ObjectCacheStats[0]++;
                return loaded;
            }
            // Below this point the group is loaded from the database; cache hits return before any
            // query runs.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();
            Group grp = new Group();
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, groupNodeID));

            // Only the subtype is read from the node row; the node type is set to Group without
            // checking the stored NodeTypeID.
            using (DataTable dt = ExecuteDBQuery(
            @"SELECT Node.NodeSubTypeID
            FROM Node
            WHERE Node.ID=[NodeID:]"
            , parameters
            , transaction))
            {
                int nodeSubType;
                // An ID with no Node row yields null, and nothing is cached for that key.
                if (dt.Rows.Count > 0)
                    nodeSubType = ((int)dt.Rows[0]["NodeSubTypeID"]);
                else
                    return null;

                grp.NodeType = ((int)StructureEnums.NodeType.Group);
                grp.ID = groupNodeID;
                grp.NodeSubType = nodeSubType;

                // The texts are filtered by language, while the plain information list and the
                // files are read without a language.
                List<NumberedObject> langDepInfos = structureRepository.GetLanguageDependentInformationListWithSortNo(groupNodeID, langID, transaction);
                List<NumberedObject> infos = structureRepository.GetInformationListWithSortNo(groupNodeID, transaction);
                List<NumberedObject> files;
                if (!repoStore.UseFileContentCache)
                {
                    files = fileRepository.GetFileListWithSortNo(groupNodeID, transaction);
                }
                else
                {
                    files = fileRepository.GetFileListWithSortNoUsingCache(groupNodeID, transaction);
                }

                // ContentList holds texts first, then information, then files; the order among
                // them comes from each item's SortNo, not from the list position.
                grp.ContentList.AddRange(langDepInfos);
                grp.ContentList.AddRange(infos);
                grp.ContentList.AddRange(files);

                // Only fully loaded groups are stored, and slot 1 of the stats counts the
                // additions.
                if (repoStore.UseCatalogueCache)
                {
                    repoStore.ObjectCache.Add(key, grp);
                    repoStore.ObjectCacheStats[1]++;
                }

                return grp;
            }
        }
        /// <summary>
        /// Forces UseFileContentCache to true for one GetGroup call and then restores the previous
        /// value.
        /// </summary>
        public Group GetGroupUsingFileCache(int groupNodeID, int langID, bool transaction)
        {
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();
            bool oldVal = rs.UseFileContentCache;
            rs.UseFileContentCache = true;
            Group g = GetGroup(groupNodeID, langID, transaction);
            rs.UseFileContentCache = oldVal;
            return g;
        }
        /// <summary>
        /// deletes all links 
        /// </summary>
        public void DeleteAllGroupLinks(int parentID, bool transaction)
        {
            // Delegates with Group as the node type, so removing links from parentID is limited to
            // children of that type.
            Locator.Resolve<StructureRepository>().DeleteNodeLinkByChildNodeType(parentID, ((int)StructureEnums.NodeType.Group), transaction);
        }
    }
}
