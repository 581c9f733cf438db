using Structure.Repositories;
using System.Collections.Generic;

namespace Structure.Repositories
{
    /// <summary>
    /// Stores manufacturer information as a node of type 22 under node 1, with its informations,
    /// texts and files linked to it. Loaded objects are cached per node.
    /// </summary>
    class ManufacturerInfoRepository : DataRepository
    {
        public ManufacturerInfoRepository(DBI dbi)
          : base(dbi)
        { }

        /// <summary>
        /// Saves a manufacturer information into the database.
        /// </summary>
        /// <param name="manufInfo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int SaveManufacturerInformation(ManufacturerInfo manufInfo, bool transaction)
        {
            // ID -1 marks an entry not yet stored. No transaction is opened here, and the flag is
            // only passed on to each call.
            StructureRepository strucRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRep = Locator.Resolve<FileRepository>();

            // New manufacturer information entry.
            if (manufInfo.ID == -1)
            {
                // Create a new node for the manufacturer information.
                manufInfo.ID = strucRep.CreateNewNode(22, 0, string.Empty, transaction);

                // The node ID must be assigned first, because the lists are saved against
                // manufInfo.ID.
                strucRep.SaveInformationList(manufInfo, transaction);
                strucRep.SaveLangDepInfoList(manufInfo, transaction);
                fileRep.SaveFileList(manufInfo.ID, manufInfo.Files, transaction);

                // Link with manufacturer information node.
                strucRep.CreateLinkIfNotExists(1, StructureEnums.TableNames.Node, manufInfo.ID, StructureEnums.TableNames.Node, 0, transaction);

                return manufInfo.ID;
            }

            // Update manufacturer information entry.
            // NOTE: Since there is only one manufacturer information, we delete the links
            // and save it new.
            strucRep.DeleteAllInfoLinks(manufInfo.ID, transaction);
            // Existing info and text links are dropped and written again from the object, so
            // entries removed from the object disappear from the node.
            strucRep.DeleteAllLangDepInfoLinks(manufInfo.ID, transaction);

            strucRep.SaveInformationList(manufInfo, transaction);
            strucRep.SaveLangDepInfoList(manufInfo, transaction);
            fileRep.SaveFileList(manufInfo.ID, manufInfo.Files, transaction);

            // Link with manufacturer information node.
            strucRep.CreateLinkIfNotExists(1, StructureEnums.TableNames.Node, manufInfo.ID, StructureEnums.TableNames.Node, 0, transaction);

            // Bring a cached instance of this entry up to date with the saved data.
            RepositoryStorage hub = Locator.Resolve<RepositoryStorage>();
            if (hub.UseCatalogueCache && hub.ObjectCache.TryGetItem("manufinfo_" + manufInfo.ID.ToString(), out object cached) && !ReferenceEquals(cached, manufInfo))
            {
                ManufacturerInfo cachedInfo = (ManufacturerInfo)cached;
                cachedInfo.Infos = manufInfo.Infos;
                cachedInfo.LangDepInfos = manufInfo.LangDepInfos;
                cachedInfo.Files = manufInfo.Files;
            }

            return manufInfo.ID;
        }

        /// <summary>
        /// Gets a manufacturer information by node ID
        /// </summary>
        /// <param name="manufInfoNodeID"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public ManufacturerInfo GetManufacturerInformation(int manufInfoNodeID, bool transaction)
        {

            // Prepare repository cache
            string cacheKey = "manufinfo_" + manufInfoNodeID.ToString();
            RepositoryStorage hub = Locator.Resolve<RepositoryStorage>();
            // retrieve object from cache if possible
            if (hub.UseCatalogueCache && hub.ObjectCache.TryGetItem(cacheKey, out object cached))
            {
                ManufacturerInfo inf = (ManufacturerInfo)cached;
                // Slot 0 counts cache hits and slot 1 counts objects stored.
                hub.ObjectCacheStats[0]++;
                return inf;
            }

            StructureRepository strucRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRep = Locator.Resolve<FileRepository>();

            ManufacturerInfo manufInfo = new ManufacturerInfo();
            manufInfo.ID = manufInfoNodeID;

            manufInfo.Infos = strucRep.GetInformationList(manufInfo.ID, transaction);
            // Texts are loaded with language 0.
            manufInfo.LangDepInfos = strucRep.GetLanguageDependentInformationList(manufInfo.ID, 0, transaction);
            manufInfo.Files = fileRep.GetFileListUsingCache(manufInfo.ID, transaction);

            // store manufacturer inforomation to cache
            if (hub.UseCatalogueCache)
            {
                hub.ObjectCache.Add(cacheKey, manufInfo);
                hub.ObjectCacheStats[1]++;
            }

            return manufInfo;
        }

        /// <summary>
        /// Gets the manufacturer information list at the top level.
        /// </summary>
        /// <returns></returns>
        public List<ManufacturerInfo> GetManufacturerInfoList(bool transaction)
        {
            StructureRepository strucRep = Locator.Resolve<StructureRepository>();

            List<ManufacturerInfo> manufInfoList = new List<ManufacturerInfo>();

            List<Node> manufInfoNodeList;
            // Reads the same parent and type that SaveManufacturerInformation links new entries
            // under.
            manufInfoNodeList = strucRep.GetSubNodes(
                1, 22, transaction);

            // Run through each manufacturer information node and get the manufacturer 
            // information object.
            foreach (Node manufInfoNode in manufInfoNodeList)
            {
                manufInfoList.Add(GetManufacturerInformation(manufInfoNode.Id, transaction));
            }

            return manufInfoList;
        }
    }
}
