/*
 * Lumsearch applications are stored as nodes whose content hangs off them as links to Information,
 * LanguageDependentInformation and File records. The save method either creates a node or strips
 * an existing one of its links and file nodes, then writes ContentList back item by item, reusing
 * any matching record already in the database. The delete method tears a node down, and the read
 * methods rebuild LUMsearchApplication objects through SQL or the shared RepositoryStorage object
 * cache. A further method lists dial-defined application entries for assignments, whose Tag
 * supplies the node ID that SaveLUMsearchApplicationForArticle links to an article. Transactions
 * come from the DataRepository base class, and collaborating repositories are resolved from
 * Locator on every call.
 */
using Structure.Repositories;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dial.Data.OleDatabases;
using Structure.LUMsearchManufFeatures.Container;

namespace Structure.Repositories
{
    /// <summary>
    /// Derives from DataRepository for BeginTransaction, EndTransaction, RollBackTransaction and
    /// ExecuteDBQuery. The class keeps no fields, so all shared state lives in the base class and
    /// in objects resolved from Locator.
    /// </summary>
    class LumSearchRepository : DataRepository
    {
        /// <summary>
        /// Only hands the DBI to the base class.
        /// </summary>
        public LumSearchRepository(DBI dbi)
           : base(dbi)
        { }

        /// <summary>
        /// Saves or updates a lumsearch application descrition into the database.
        /// </summary>
        /// <param name="lumsearchApplication"></param>
        /// <param name="newApplication"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int SaveLUMsearchApplication(LUMsearchApplication lumsearchApplication, bool newApplication, bool transaction)
        {

            // Resolved once per call. Some later steps resolve StructureRepository from Locator
            // again instead of using this local.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // If no UpdateGUID exists, set a new guid in the newFile object.
            if (lumsearchApplication.UpdateGUID == string.Empty)
                lumsearchApplication.UpdateGUID = System.Guid.NewGuid().ToString();

            // Two branches. A new application gets a fresh node and then its links. An existing
            // one reuses lumsearchApplication.ID as the node, loses its file nodes and content
            // links, and has them rebuilt from ContentList. Both branches return the node ID on
            // success and -1 on any exception.
            if (newApplication)
            {
                // When transaction is false, this method begins, commits and rolls back nothing.
                // The repository calls inside still pass true as their own transaction flag.
                if (transaction)
                    BeginTransaction();

                // Every exception in this block ends in the catch, which rolls back only if this
                // call began the transaction and returns -1. This includes the explicit throws for
                // a failed node, a failed file save or an unknown content type.
                try
                {
                    // HINT: If a new Value Description is added, we suppose that no assignment
                    // could be found in the DB.

                    // Make sure we have unique dial definded informations
                    foreach (NumberedObject no in lumsearchApplication.ContentList)
                    {
                        // Only the first dial-defined Information of the UpdateGUID type is
                        // examined. The break below leaves the loop after it, whether or not its
                        // content was replaced.
                        if (no.Content is Information)
                        {
                            Information info = (Information)no.Content;
                            if (info.DialDefined == 1 && info.InformationTypeID == (int)StructureEnums.InfoTypes.UpdateGUID)
                            {
                                // A result other than -1 means an equal information already exists
                                // in the database. The content is then replaced by a fresh GUID so
                                // the new application's value differs from it.
                                if (structureRepository.CheckInformationInDB(info, true) != -1)
                                    info.Content = System.Guid.NewGuid().ToString();
                                break;
                            }
                        }
                    }

                    // Create a new node.
                    int nodeID = structureRepository.CreateNewNode(31, 63, string.Empty, true);

                    // CreateNewNode reports failure as -1. The bare exception only serves to reach
                    // the catch block, which rolls back and returns -1.
                    if (nodeID == -1)
                        throw new System.Exception();
                    else
                    {
                        // Link the new node with its parent node.
                        Locator.Resolve<StructureRepository>().CreateLink(3, StructureEnums.TableNames.Node, nodeID, 
                            StructureEnums.TableNames.Node);

                        // Run through all informations of the group and create 
                        // new Informations or new links.
                        foreach (NumberedObject no in lumsearchApplication.ContentList)
                        {
                            // The item's SortNo is stored on whichever link is created for it
                            // below.
                            int sortNo = no.SortNo;

                            // The explicit exclusion routes LanguageDependentInformation to the
                            // next branch even if it would also pass the Information test.
                            if (no.Content is Information && !(no.Content is LanguageDependentInformation))
                            {
                                Information info = (Information)no.Content;
                                // Find-or-create: an equal information already in the database is
                                // only linked, not saved again. -1 means none was found.
                                int infoID = structureRepository.CheckInformationInDB(info, true);

                                if (infoID == -1)
                                {
                                    // Need to create a node.
                                    int newID = Locator.Resolve<StructureRepository>().GetNextFreeId("Information", true);
                                    // The ID must be set before saving because the link below uses
                                    // info.ID. The caller's Information object is changed in
                                    // place.
                                    info.ID = newID;
                                    structureRepository.SaveInformation(info);
                                    // The IfNotExists variant is used for both new and reused
                                    // records, with this item's sort number.
                                    structureRepository.CreateLinkIfNotExists(nodeID, 
                                        StructureEnums.TableNames.Node, 
                                        info.ID, 
                                        StructureEnums.TableNames.Information, sortNo);
                                }
                                else
                                {
                                    // Need to create a link between Node Assignment and information.
                                    structureRepository.CreateLinkIfNotExists(nodeID, 
                                        StructureEnums.TableNames.Node, 
                                        infoID, 
                                        StructureEnums.TableNames.Information, sortNo);
                                }
                            }
                            else if (no.Content is LanguageDependentInformation)
                            {

                                // Follows the same find-or-create pattern as plain informations,
                                // but with its own ID sequence and a TypeName passed on the link.
                                LanguageDependentInformation ldi = (LanguageDependentInformation)no.Content;

                                // A blank or whitespace TypeName becomes "0" before the lookup, so
                                // the lookup and the link both see the same value. This modifies
                                // the caller's object.
                                if (string.IsNullOrWhiteSpace(ldi.TypeName))
                                    ldi.TypeName = "0";

                                // -1 means no matching language-dependent record exists.
                                int ldiID = structureRepository.CheckLanguageDependentInformationInDB(ldi, true);

                                if (ldiID == -1)
                                {
                                    // Need to create a node.
                                    int newID = Locator.Resolve<StructureRepository>().GetNextFreeId("LanguageDependentInfo", true);
                                    // Set before saving because the link below uses ldi.ID.
                                    ldi.ID = newID;
                                    structureRepository.SaveLanguageDependentInformation(ldi);
                                    // Besides the sort number, the link also carries the TypeName
                                    // normalised above.
                                    structureRepository.CreateLinkIfNotExists(
                                        nodeID, 
                                        StructureEnums.TableNames.Node, 
                                        ldi.ID, //For new inserted LDI, use actual ID.
                                        StructureEnums.TableNames.LanguageDependentInfo, 
                                        sortNo, ldi.TypeName);
                                }
                                else
                                {
                                    // For an existing record only a link is created. It uses the
                                    // found ID, and ldi.ID is left as it was.
                                    structureRepository.CreateLinkIfNotExists(nodeID, 
                                        StructureEnums.TableNames.Node, 
                                        ldiID,  //For existing ONES
                                        StructureEnums.TableNames.LanguageDependentInfo, 
                                        sortNo, ldi.TypeName);

                                }
                            }
                            else if (no.Content is Structure.File)
                            {
                                // Files are saved through FileRepository, and the returned ID is
                                // linked with TableNames.Node as the child table.
                                Structure.File file = (Structure.File)no.Content;
                                // SaveFile reports failure as -1. That is turned into an exception
                                // so the whole save fails and, if started here, rolls back.
                                int fileID = fileRepository.SaveFile(file, true);

                                if (fileID == -1)
                                    throw new System.Exception("File not saved");
                                else
                                    structureRepository.CreateLink(nodeID, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node, sortNo);

                            }

                            else
                                throw new System.Exception("Type unknown");

                        }

                        // Both paths return nodeID. They differ only in whether this call commits
                        // the transaction it began.
                        if (transaction)
                        {
                            EndTransaction();
                            return nodeID;
                        }
                        else
                            return nodeID;

                    }
                }
                catch
                {
                    // The caller's transaction is left untouched when this call did not start one.
                    // Then only the -1 result signals the failure.
                    if (transaction)
                        RollBackTransaction();

                    return -1;
                }

            }
            else
            {
                // Update lumsearch application.

                // Start transaction.
                if (transaction)
                    BeginTransaction();

                // The update rebuilds rather than diffs. First every file node under the
                // application is deleted outright. Next the application's info, language-dependent
                // and node links are removed. Last, ContentList is written back exactly as in the
                // new-application branch.
                try
                {
                    // Remove all links.

                    // Delete all attached files.
                    foreach (int fileNodeID in fileRepository.GetFileNodeIDList(lumsearchApplication.ID, true))
                    {
                        // Each file node is stripped of every link kind before DeleteNode removes
                        // the node itself.
                        structureRepository.DeleteLinks(fileNodeID, true);
                        structureRepository.DeleteAllInfoLinks(fileNodeID, true);
                        structureRepository.DeleteAllLangDepInfoLinks(fileNodeID, true);
                        structureRepository.DeleteAllNodeLinks(fileNodeID, true);
                        structureRepository.DeleteNode(fileNodeID, true);
                    }

                    // Delete all links.
                    structureRepository.DeleteAllInfoLinks(lumsearchApplication.ID, true);
                    structureRepository.DeleteAllLangDepInfoLinks(lumsearchApplication.ID, true);
                    // Only links are removed from the application node. The node itself is kept,
                    // so lumsearchApplication.ID can serve as nodeID for the new links.
                    structureRepository.DeleteAllNodeLinks(lumsearchApplication.ID, true);

                    // Create new links

                    int nodeID = lumsearchApplication.ID;

                    // Run through all informations of the group and create new
                    // Informations or new links.
                    foreach (NumberedObject no in lumsearchApplication.ContentList)
                    {
                        int sortNo = no.SortNo;
                        // Same find-or-create handling as in the new-application branch, now
                        // linking to the existing node.
                        if (no.Content is Information && !(no.Content is LanguageDependentInformation))
                        {
                            Information info = (Information)no.Content;
                            // -1 means no equal information is stored yet.
                            int infoID = structureRepository.CheckInformationInDB(info, true);

                            if (infoID == -1)
                            {
                                // Need to create a node.
                                int newID = Locator.Resolve<StructureRepository>().GetNextFreeId("Information", true);
                                // Set before saving because the link below uses info.ID. This
                                // modifies the caller's object.
                                info.ID = newID;
                                structureRepository.SaveInformation(info);
                                Locator.Resolve<StructureRepository>().CreateLinkIfNotExists(nodeID, 
                                    StructureEnums.TableNames.Node, 
                                    info.ID, 
                                    StructureEnums.TableNames.Information, sortNo);
                            }
                            else
                            {
                                // Need to create a link between Node Assignment and information.
                                Locator.Resolve<StructureRepository>().CreateLinkIfNotExists(nodeID, 
                                    StructureEnums.TableNames.Node, 
                                    infoID, 
                                    StructureEnums.TableNames.Information, sortNo);
                            }
                        }


                        else if (no.Content is LanguageDependentInformation)
                        {
                            LanguageDependentInformation ldi = (LanguageDependentInformation)no.Content;

                            if (string.IsNullOrWhiteSpace(ldi.TypeName))
                                ldi.TypeName = "0";

                            // TypeName is already normalised to "0" when blank, so lookup and link
                            // agree.
                            int ldiID = structureRepository.CheckLanguageDependentInformationInDB(ldi, true);

                            if (ldiID == -1)
                            {
                                // Need to create a node.
                                int newID = Locator.Resolve<StructureRepository>().GetNextFreeId("LanguageDependentInfo", true);
                                // Assigned before saving because the link below uses ldi.ID.
                                ldi.ID = newID;
                                structureRepository.SaveLanguageDependentInformation(ldi);
                                structureRepository.CreateLinkIfNotExists(
                                    nodeID, 
                                    StructureEnums.TableNames.Node, 
                                    ldi.ID, //For new inserted LDI, use actual ID.
                                    StructureEnums.TableNames.LanguageDependentInfo, 
                                    sortNo, ldi.TypeName);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(nodeID, 
                                    StructureEnums.TableNames.Node, 
                                    ldiID,  //For existing ONES
                                    StructureEnums.TableNames.LanguageDependentInfo, 
                                    sortNo, ldi.TypeName);
                            }
                        }
                        else if (no.Content is Structure.File)
                        {
                            Structure.File file = (Structure.File)no.Content;
                            // All earlier file nodes of this application were deleted above, so
                            // each file's ID is reset to -1 before it is saved again. This changes
                            // the caller's File objects.
                            file.ID = -1;
                            int fileID = fileRepository.SaveFile(file, true);
                            // A -1 result aborts the whole update through the catch block.
                            if (fileID == -1)
                                throw new System.Exception("File not saved");
                            else
                                structureRepository.CreateLink(nodeID, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node, sortNo);
                        }
                        else
                            throw new System.Exception("Type unknown");
                    }
                    // Commits only a transaction this call began. Either way the unchanged node ID
                    // is returned.
                    if (transaction)
                    {
                        EndTransaction();
                        return nodeID;
                    }

                    else
                        return nodeID;

                }
                catch
                {
                    // Rolls back only if this call began the transaction. In every case -1 is
                    // returned.
                    if (transaction)
                        RollBackTransaction();

                    return -1;
                }
            }
        }

        /// <summary>
        /// Deletes a lumsearch application node from the repository, including attached
        /// files.
        /// </summary>
        /// <param name="nodeID"></param>
        /// <param name="removeLinks"></param>
        /// <returns></returns>
        public bool DeleteLUMsearchApplication(int nodeID, bool removeLinks)
        {
            // Unlike the save method, delete always runs inside its own transaction, with no flag
            // to turn it off.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // Start transaction.
            BeginTransaction();

            // Any exception rolls everything back and yields false. Success commits and yields
            // true.
            try
            {
                // The sub-node list is captured before DeleteSubNodes runs, so the file nodes
                // among them can still be found afterwards.
                List<Node> deleteNodes = structureRepository.GetSubNodes(nodeID, true);

                // Delete all subnodes as well as the node itself and all its links
                structureRepository.DeleteSubNodes(nodeID, true);
                // All link kinds of the application node are cleared before DeleteNode removes the
                // node itself.
                structureRepository.DeleteLinks(nodeID, true);
                structureRepository.DeleteAllNodeLinks(nodeID, true);
                structureRepository.DeleteAllLangDepInfoLinks(nodeID, true);
                structureRepository.DeleteAllInfoLinks(nodeID, true);
                structureRepository.DeleteNode(nodeID, true);
                // Remove a link between the lumsearch application node and
                // an eventual assignment or luminaire node.
                structureRepository.DeleteLink(3, nodeID, StructureEnums.TableNames.Node, true);

                // Delete all links to any file nodes (!)
                foreach (Node node in deleteNodes.Where(n =>
                 n.Type == StructureEnums.NodeTypes.File &&
                 n.SubType == (StructureEnums.NodeSubTypes)60))
                    structureRepository.DeleteLinks(node.Id, true);

                // With removeLinks, DeleteNodeLinks is also called for the deleted node's ID.
                if (removeLinks)
                    structureRepository.DeleteNodeLinks(nodeID, true);


                // Commits only after every delete step succeeded.
                EndTransaction();

                return true;
            }
            catch (System.Exception)
            {
                RollBackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Links an article node directly to lumsearch application nodes. First, each of its
        /// type-39 language-dependent entries with an int[] Tag becomes a node link to Tag[0], and
        /// the entry's own link is removed. Then each application with ID -1 is matched by
        /// NameString against the dial-defined entries for language 0 and linked the same way. The
        /// transaction flag is passed only to DeleteLink; the other calls use their defaults.
        /// </summary>
        public void SaveLUMsearchApplicationForArticle(Structure.Article luminaire, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve < StructureRepository >();
            
            // Collects the application node IDs linked in the first pass.
            List<int> foundLdiForLsApplication = new List<int>();

            foreach (LanguageDependentInformation ldi in luminaire.LangDepInfos)
                if (ldi.InformationTypeID == 39)
                    if (ldi.Tag is int[] nav)
                    {
                        // nav[0] is the application node ID, as set by
                        // GetLUMseachApplicationsAsAssignmentList; nav[1] is not read here.
                        foundLdiForLsApplication.Add(nav[0]);
                        structureRepository.CreateLinkIfNotExists(luminaire.ID, StructureEnums.TableNames.Node, nav[0], StructureEnums.TableNames.Node);
                        // The article's link to the language-dependent entry is removed because
                        // the direct node link above now takes its place.
                        structureRepository.DeleteLink(luminaire.ID, StructureEnums.TableNames.Node, ldi.ID, StructureEnums.TableNames.LanguageDependentInfo, transaction);
                    }

            // Only applications whose ID is -1 are handled here. The assignment list query below
            // runs once for each of them.
            foreach (LUMsearchApplication lsApplication in luminaire.LUMSearchApplications.Where(application => application.ID == -1 && !foundLdiForLsApplication.Contains(application.ID)))
            {
                // Every entry whose content equals the application's NameString is linked, so
                // several matches produce several links.
                GetLUMseachApplicationsAsAssignmentList(0, transaction).Where(ldi => ldi.DialDefined == 1 && ldi.InformationTypeID == 39 && lsApplication.NameString == ldi.Content).ToList().ForEach(ldi =>
                {
                    // Entries from GetLUMseachApplicationsAsAssignmentList always carry an int[]
                    // Tag, so this pattern match also binds nav for use.
                    if (ldi.Tag is int[] nav)
                        // create link for found lum search applications
                        Locator.Resolve<StructureRepository>().CreateLinkIfNotExists(luminaire.ID, StructureEnums.TableNames.Node, nav[0], StructureEnums.TableNames.Node);
                    // This return only ends the current lambda call; ForEach goes on with the next
                    // entry.
                    return;
                });
            }
        }

        /// <summary>
        /// Gets a list contains all lumsearch informations nodes that are linked to the supplied 
        /// node using the supplied language id.
        /// </summary>
        /// <param name="nodeID"></param>
        /// <param name="langID"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<LUMsearchApplication> GetNodeLUMsearchApplicationList(int nodeID, int langID, bool transaction)
        {
            // if cached objects are used, determine node IDs from node cache
            RepositoryStorage hub = Locator.Resolve<RepositoryStorage>();
            // Both cache flags must be on for the node cache path. Otherwise the links are read
            // with SQL below.
            if (hub.UseCatalogueCache && hub.UseNodeCache)
            {
                // Sub-nodes of type 31 under the given node, taken from the node cache.
                List<Node> luminaireNodes = Locator.Resolve<StructureRepository>().GetSubNodes(nodeID, 31, transaction);
                List<LUMsearchApplication>nodes = new List<LUMsearchApplication>(luminaireNodes.Count);
                foreach (Node node in luminaireNodes)
                {
                    // Each application is loaded through GetLUMseachApplication, which may serve
                    // it from the object cache. A null result for a vanished node is still added.
                    LUMsearchApplication vd = GetLUMseachApplication(node.Id, langID, transaction);
                    nodes.Add(vd);
                }
                return nodes;
            }

            // otherwise determine node IDs from repository
            List<LUMsearchApplication> valueDescriptions = new List<LUMsearchApplication>();

            // Named parameters fill the matching [Name:] placeholders in the SQL text.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterList = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameterList.Add(new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, nodeID));
            parameterList.Add(new OleDatabaseCommandParameter("NodeTypeLUMsearchApplication", System.Data.OleDb.OleDbType.Integer, 31));

            // Finds the child nodes of the given node through NodeLink whose NodeTypeID is 31.
            // This yields one row per linked application.
            using (DataTable clientsTable = ExecuteDBQuery
                ("SELECT LUMsearchApplicationNode.ID AS LUMsearchApplicationNodeID\n" +
                "FROM (Node INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID) INNER JOIN Node AS LUMsearchApplicationNode ON NodeLink.ChildID = LUMsearchApplicationNode.ID\n" +
                "WHERE Node.ID=[NodeID:] AND LUMsearchApplicationNode.NodeTypeID=[NodeTypeLUMsearchApplication:]", parameterList, transaction))
            {
                int rows = clientsTable.Rows.Count;
                for (int row = 0; row < rows; row++)
                {
                    // Convert.ToInt32 accepts whatever numeric type the provider returns for the
                    // ID column.
                    int valueDescriptionNodeID = System.Convert.ToInt32(clientsTable.Rows[row]["LUMsearchApplicationNodeID"]);
                    LUMsearchApplication vd = GetLUMseachApplication(valueDescriptionNodeID, langID, transaction);
                    valueDescriptions.Add(vd);
                }
            }

            // Empty when the node has no linked applications.
            return valueDescriptions;
        }

        /// <summary>
        /// Gets a lumsearch application node from the database.
        /// </summary>
        /// <param name="applicationNodeID"></param>
        /// <param name="langID"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public LUMsearchApplication GetLUMseachApplication(int applicationNodeID, int langID, bool transaction)
        {

            // Prepare repository cache
            string cacheKey = "lumappl_" + applicationNodeID.ToString() + "_" + langID.ToString();
            // The key combines node and language, e.g. node 120 with language 2 gives
            // "lumappl_120_2", so each language version is cached separately.
            RepositoryStorage hub = Locator.Resolve<RepositoryStorage>();
            // retrieve object from cache if possible
            if (hub.UseCatalogueCache && hub.ObjectCache.TryGetItem(cacheKey, out object cached))
            {
                // A cache hit returns the shared instance itself, so a change made by one caller
                // is seen by later callers. ObjectCacheStats[0] counts these hits.
                LUMsearchApplication lsapp = (LUMsearchApplication)cached;
                hub.ObjectCacheStats[0]++;
                return lsapp;
            }

            // New object to be filled from the database when there is no cache hit.
            Structure.LUMsearchManufFeatures.Container.LUMsearchApplication application = new LUMsearchApplication();

            StructureRepository structureRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // Execute via code.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterList = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            // The same NodeID parameter also feeds the content queries through the other
            // repositories.
            OleDatabaseCommandParameter pNodeID = new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, applicationNodeID);
            parameterList.Add(pNodeID);

            // Query for the node sub type.
            using (DataTable clientsTable = ExecuteDBQuery
                ("SELECT Node.NodeSubTypeID\n" +
                "FROM Node\n" +
                "WHERE Node.ID=[NodeID:]", parameterList, transaction))
            {
                // An unknown node ID yields null, and nothing is cached for it.
                int nodeSubtypeID;
                if (clientsTable.Rows.Count > 0)
                    nodeSubtypeID = (int)clientsTable.Rows[0]["NodeSubTypeID"];
                else
                    return null;

                // NodeType is fixed to 31, the type used in the node queries. ID and subtype come
                // from the argument and the query.
                application.NodeType = 31;
                application.ID = applicationNodeID;
                application.NodeSubType = nodeSubtypeID;

                // ContentList is filled in a fixed order: language-dependent informations, then
                // informations, then files. Each NumberedObject keeps its own SortNo, and the list
                // is not reordered by it.
                List<NumberedObject> list1 = structureRep.GetLanguageDependentInformationListWithSortNo(applicationNodeID,
                    langID, transaction);
                List<NumberedObject> list2 = structureRep.GetInformationListWithSortNo(applicationNodeID, transaction);
                List<NumberedObject> list3 = fileRepository.GetFileListWithSortNoUsingCache(applicationNodeID, transaction);

                application.ContentList.AddRange(list1);
                application.ContentList.AddRange(list2);
                application.ContentList.AddRange(list3);

                // store lum search application to cache
                if (hub.UseCatalogueCache)
                {
                    // Only a fully assembled object is cached. ObjectCacheStats[1] counts these
                    // stores.
                    hub.ObjectCache.Add(cacheKey, application);
                    hub.ObjectCacheStats[1]++;
                }

                return application;
            }
        }

        /// <summary>
        /// Converts a LUMsearchApplication values to a LanguageDependentInformation-List
        /// to use it within an assignment.
        /// </summary>
        /// <param name="langID"></param>
        /// <returns></returns>
        public List<LanguageDependentInformation> GetLUMseachApplicationsAsAssignmentList(int langID, bool transaction)
        {
            // Stays empty when no node matches the filter below.
            List<LanguageDependentInformation> ldiList = new List<LanguageDependentInformation>();

            // Execute first query.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterList = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            // Only nodes of type 31 and subtype 63 whose dial-defined language-dependent entries
            // have type 39 and the requested language qualify.
            parameterList.Add(new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, 31));
            parameterList.Add(new OleDatabaseCommandParameter("NodeSubTypeID", System.Data.OleDb.OleDbType.Integer, (StructureEnums.NodeSubTypes)63));
            parameterList.Add(new OleDatabaseCommandParameter("LangID", System.Data.OleDb.OleDbType.Integer, langID));
            parameterList.Add(new OleDatabaseCommandParameter("LDIType", System.Data.OleDb.OleDbType.Integer, 39));

            // Joins each node to its entries through LanguageDependentInfoLink and to its parents
            // through NodeLink, grouping per node and entry. Count(NodeLink.ParentID)-1 therefore
            // gives the parent links beyond one, e.g. three parents give Used = 2; Used is
            // selected but not read below. Because NodeLink is an inner join, nodes without any
            // parent link drop out. Content is cut to its first 65000 characters.
            using (DataTable table = ExecuteDBQuery("" +
                "SELECT Node.ID AS NodeID, " +
                "LanguageDependentInfo.ID AS LangDepInfoID, " +
                "Left(LanguageDependentInfo.Content,65000) AS Content, " +
                "Count(NodeLink.ParentID)-1 AS Used \n" +
                "FROM ((LanguageDependentInfoLink " +
                "INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) " +
                "INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) " +
                "INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID\n" +
                "GROUP BY Node.ID, LanguageDependentInfo.ID, Left(LanguageDependentInfo.Content,65000), Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageID, LanguageDependentInfo.LanguageDependentInfoTypeID\n" +
                "HAVING ((Node.NodeTypeID=[NodeTypeID:]) AND (Node.NodeSubTypeID=[NodeSubTypeID:]) AND (LanguageDependentInfo.DialDefined=1) AND (LanguageDependentInfo.LanguageID=[LangID:]) AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDIType:])", parameterList, transaction))
            {

                // Run through the results.
                int rows = table.Rows.Count;
                // Builds one entry per returned node and entry pair, in the order the rows come
                // back.
                for (int row = 0; row < rows; row++)
                {
                    int ldID = System.Convert.ToInt32(table.Rows[row]["LangDepInfoID"]);
                    // Content is cast directly to string, unlike the IDs, which go through
                    // Convert.
                    string ldc = (string)table.Rows[row]["Content"];
                    int nnID = System.Convert.ToInt32(table.Rows[row]["NodeID"]);

                    // Fixed to 63 to match the query filter, so it is not read from the row.
                    int nSubtypeId = 63;

                    // Tag holds {node ID, subtype}. SaveLUMsearchApplicationForArticle reads
                    // element 0 of it to link an article to the application node.
                    LanguageDependentInformation ldiEntry = new LanguageDependentInformation()
                    {
                        ID = ldID,
                        Content = ldc,
                        LangID = langID,
                        InformationTypeID = 39,
                        DialDefined = 1,
                        Tag = new int[] { nnID, nSubtypeId },
                    };

                    ldiList.Add(ldiEntry);
                }
                // Built inside the using block, which disposes the table once the list is
                // returned.
                return ldiList;
            }
        }

        /// <summary>
        /// Gets the luminaire table for the lumsearch import, including the lumsearch usage
        /// of each luminaire.
        /// </summary>
        /// <returns></returns>
        public DataTable GetLuminaireTableForLumSearchImport(bool removeUnusedArticles, bool useTransaction)
        {
            // Supplies the luminaire table; StructureRepository supplies the node IDs that carry a
            // given information.
            ArticleRepository articleRep = Locator.Resolve<ArticleRepository>();
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();
            // Template information: type 51, dial-defined, with content "True" from bool.ToString.
            // The nodes carrying an equal information are collected next.
            Information info = new Information()
            {
                InformationTypeID = 51,
                DialDefined = 1,
                Content = true.ToString()
            };

            // The collected IDs are matched against ArticleNodeID below.
            List<int> nodeIdsWithInformation = structureRep.GetNodeIdsWithInformation(info, useTransaction);

            // reading in luminaire information     
            DataTable luminaireTable = articleRep.GetLuminaireTableWithoutStatus(
                (StructureEnums.ArticleStatus)16, useTransaction);

            // adding new column UseInLumSearch
            luminaireTable.Columns.Add("UseInLumSearch", typeof(bool));

            // Run through tbe rows of the luminaire table
            for (int row = luminaireTable.Rows.Count - 1; row >= 0; row--)
            {

                // Rows are visited from last to first, so RemoveAt never shifts a row that is
                // still to be visited. Rows without an ArticleNodeID are dropped.
                if (luminaireTable.Rows[row]["ArticleNodeID"] == System.DBNull.Value)
                    luminaireTable.Rows.RemoveAt(row);
                else
                {
                    // The flag is true when the article node is not in the list. E.g. with list
                    // [5, 9], ArticleNodeID 9 gets false and 7 gets true. The direct (int) cast
                    // requires the column to hold Int32 values.
                    bool useInLum = !nodeIdsWithInformation.Contains((int)luminaireTable.Rows[row]["ArticleNodeID"]);
                    luminaireTable.Rows[row]["UseInLumSearch"] = useInLum;
                    // With removeUnusedArticles, rows flagged false are removed right after their
                    // flag is set.
                    if (removeUnusedArticles && !useInLum)
                        luminaireTable.Rows.RemoveAt(row);
                }
            }

            // The returned table carries the added UseInLumSearch column on every remaining row.
            return luminaireTable;
        }
    }
}
