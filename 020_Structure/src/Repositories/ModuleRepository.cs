using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Light modules: a Module node (sub type cModuleSimple or cModuleSegmented) below the geometry
    /// equipment list with its geometry row, texts, files and own geometries, and its channels as
    /// Channel nodes below it in their order, each with its lamps and equipment. Deleting one only
    /// marks it deleted (LibraryNodes).
    /// </summary>
    internal class ModuleRepository : DataRepository
    {
        public ModuleRepository(DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// Runs in a transaction of its own. ID -1 creates the module node; any other ID rewrites
        /// it: its texts, geometry row and the links to its files, geometries and channels follow
        /// the object. Returns the module's id, or -1 when the save failed (reported through
        /// OperationFailed, MessageCode 2 for a linked geometry that is not in the database) and
        /// was rolled back.
        /// </summary>
        public int SaveModule(Module module)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            GeometryRepository geometryRepository = Locator.Resolve<GeometryRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

            int oldID = module.ID;
            BeginTransaction();
            try
            {
                if (module.ID == -1)
                {
                    module.ID = structureRepository.CreateNewNode((int)NodeTypes.Module, module.NodeSubType, string.Empty, true);
                    structureRepository.CreateLinkIfNotExists(LibraryNodes.GeometryEquipmentListNodeId, TableNames.Node, module.ID, TableNames.Node, 0, true);
                }
                else
                {
                    structureRepository.DeleteAllInfoLinks(module.ID, true);
                    structureRepository.DeleteAllLangDepInfoLinks(module.ID, true);
                    structureRepository.DeleteLinkByChildType(module.ID, (int)TableNames.Geometry, true);
                    structureRepository.DeleteNodeLinkByChildNodeType(module.ID, (int)NodeTypes.Geometry, true);
                    structureRepository.DeleteNodeLinkByChildNodeType(module.ID, (int)NodeTypes.Channel, true);
                }

                if (module.GeoData != null)
                {
                    int geoDataID = geometryRepository.SaveGeometryData(module.GeoData, true);
                    structureRepository.CreateLinkIfNotExists(module.ID, TableNames.Node, geoDataID, TableNames.Geometry, 0, true);
                }
                structureRepository.SaveInformationList(module, true);
                structureRepository.SaveLangDepInfoList(module, true);
                fileRepository.SaveFileList(module.ID, module.Files, true);
                SaveGeometries(module.ID, module.Geometries);

                for (int sortNo = 0; sortNo < module.Channels.Count; sortNo++)
                {
                    Channel channel = module.Channels[sortNo];
                    if (channel.ID == -1)
                    {
                        channel.ID = structureRepository.CreateNewNode((int)NodeTypes.Channel, channel.NodeSubType, string.Empty, true);
                    }
                    else
                    {
                        structureRepository.DeleteAllInfoLinks(channel.ID, true);
                        structureRepository.DeleteAllLangDepInfoLinks(channel.ID, true);
                        structureRepository.DeleteAllNodeLinks(channel.ID, true);
                    }
                    channel.SortNo = sortNo;
                    structureRepository.CreateLinkIfNotExists(module.ID, TableNames.Node, channel.ID, TableNames.Node, sortNo, true);
                    structureRepository.SaveInformationList(channel, true);
                    structureRepository.SaveLangDepInfoList(channel, true);
                    SaveGeometries(channel.ID, channel.Geometries);
                }

                EndTransaction();
                return module.ID;
            }
            catch (Exception e)
            {
                repositoryStorage.OnOperationFailed(new DBAEventArgs
                {
                    MessageCode = e is ReferenceNotFoundException ? 2 : 0,
                    Message = e.Message,
                    ThrownException = e,
                    MethodeName = "SaveModule"
                });
                RollBackTransaction();
                module.ID = oldID;
                return -1;
            }
        }

        /// <summary>
        /// A LinkOnly geometry (e.g. a lamp of the lamp list) is only linked and must be in the
        /// database; any other one is saved as a geometry first. Links keep the list's order.
        /// </summary>
        private void SaveGeometries(int parentID, List<Geometry> geometries)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            GeometryRepository geometryRepository = Locator.Resolve<GeometryRepository>();

            for (int sortNo = 0; sortNo < geometries.Count; sortNo++)
            {
                Geometry geometry = geometries[sortNo];
                int id = geometry.ID;
                if (!geometry.LinkOnly)
                {
                    id = geometryRepository.SaveGeometry(geometry, true);
                }
                else if (structureRepository.AssertNodeInDB(id, geometry.NodeType, geometry.NodeSubType, false, true) != DBA.NodeResult.Success)
                {
                    throw new ReferenceNotFoundException("Geometry node check failed!");
                }
                structureRepository.CreateLinkIfNotExists(parentID, TableNames.Node, id, TableNames.Node, sortNo, true);
            }
        }

        /// <summary>
        /// Null when the node is no module. Its geometries and the geometries of its channels are
        /// read as GeometryRepository.GetGeometryList reads them (lamps LinkOnly).
        /// </summary>
        public Module GetModule(int moduleId, int langId, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            GeometryRepository geometryRepository = Locator.Resolve<GeometryRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            if (structureRepository.GetNodeTypeId(moduleId, transaction) != (int)NodeTypes.Module)
            {
                return null;
            }

            return new Module
            {
                ID = moduleId,
                NodeSubType = structureRepository.GetNodeSubTypeId(moduleId, transaction),
                GeoData = geometryRepository.GetGeometryData(moduleId, transaction),
                Infos = structureRepository.GetInformationList(moduleId, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(moduleId, langId, transaction),
                Files = fileRepository.GetFileList(moduleId, transaction),
                Geometries = geometryRepository.GetGeometryList(moduleId, langId, transaction),
                Channels = GetChannelList(moduleId, langId, transaction)
            };
        }

        /// <summary>
        /// The channels below the node in their order, SortNo counting from 0.
        /// </summary>
        public List<Channel> GetChannelList(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            GeometryRepository geometryRepository = Locator.Resolve<GeometryRepository>();

            List<Node> channelNodes = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.Channel, transaction);
            List<Channel> channels = new List<Channel>(channelNodes.Count);
            for (int sortNo = 0; sortNo < channelNodes.Count; sortNo++)
            {
                int channelID = channelNodes[sortNo].Id;
                channels.Add(new Channel
                {
                    ID = channelID,
                    NodeSubType = (int)channelNodes[sortNo].SubType,
                    SortNo = sortNo,
                    Infos = structureRepository.GetInformationList(channelID, transaction),
                    LangDepInfos = structureRepository.GetLanguageDependentInformationList(channelID, langID, transaction),
                    Geometries = geometryRepository.GetGeometryList(channelID, langID, transaction)
                });
            }
            return channels;
        }

        public void DeleteModule(int moduleId, bool transaction)
        {
            LibraryNodes.MarkDeleted(Locator.Resolve<StructureRepository>(), moduleId, transaction);
        }

        public DataTable GetModuleList(int langID, bool transaction)
        {
            return LibraryNodes.GetList(this, NodeTypes.Module, -1, langID, false, transaction);
        }

        /// <summary>
        /// The rows of GetModuleList for the given module ids only.
        /// </summary>
        public DataTable GetModuleList(int langID, List<int> nodeIds, bool transaction)
        {
            return KeepRows(GetModuleList(langID, transaction), id => nodeIds.Contains(id));
        }

        public DataTable GetDeletedModuleList(int langID, bool transaction)
        {
            return LibraryNodes.GetList(this, NodeTypes.Module, -1, langID, true, transaction);
        }

        /// <summary>
        /// The rows of GetModuleList whose channels hold a lamp of absolute photometry.
        /// </summary>
        public DataTable GetAbsoluteModules(int langID, bool transaction)
        {
            HashSet<int> absoluteModules = GetAbsoluteModuleIds(transaction);
            return KeepRows(GetModuleList(langID, transaction), id => absoluteModules.Contains(id));
        }

        /// <summary>
        /// The other rows of GetModuleList.
        /// </summary>
        public DataTable GetRelativeModules(int langID, bool transaction)
        {
            HashSet<int> absoluteModules = GetAbsoluteModuleIds(transaction);
            return KeepRows(GetModuleList(langID, transaction), id => !absoluteModules.Contains(id));
        }

        private HashSet<int> GetAbsoluteModuleIds(bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ChannelType", OleDbType.Integer, (int)NodeTypes.Channel),
                new OleDatabaseCommandParameter("LampDataTable", OleDbType.Integer, (int)TableNames.LampData)
            };

            using (DataTable table = ExecuteDBQuery("SELECT DISTINCT ChannelLink.ParentID FROM ((NodeLink AS ChannelLink INNER JOIN Node AS ChannelNode ON ChannelLink.ChildID = ChannelNode.ID)" +
                " INNER JOIN NodeLink AS LampLink ON ChannelNode.ID = LampLink.ParentID) INNER JOIN (Link INNER JOIN LampData ON Link.ChildID = LampData.ID) ON LampLink.ChildID = Link.ParentID" +
                " WHERE ChannelNode.NodeTypeID=[ChannelType:] AND Link.ChildTableNameID=[LampDataTable:] AND LampData.IsAbsolutePhotometry=1", parameters, transaction))
            {
                return new HashSet<int>(table.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["ParentID"])));
            }
        }

        private static DataTable KeepRows(DataTable table, Func<int, bool> keep)
        {
            for (int i = table.Rows.Count - 1; i >= 0; i--)
            {
                if (!keep(Convert.ToInt32(table.Rows[i]["ID"])))
                {
                    table.Rows.RemoveAt(i);
                }
            }
            return table;
        }

        /// <summary>
        /// Searches every module below the node, recursively through the nodes that are no
        /// modules; each module once, in the order found.
        /// </summary>
        public List<int> SearchModuleNodes(int NodeID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            List<int> returnValue = new List<int>();
            foreach (Node subNode in structureRepository.GetSubNodes(NodeID, transaction))
            {
                List<int> found = subNode.Type == NodeTypes.Module ? new List<int> { subNode.Id } : SearchModuleNodes(subNode.Id, transaction);
                foreach (int id in found)
                {
                    if (!returnValue.Contains(id))
                    {
                        returnValue.Add(id);
                    }
                }
            }
            return returnValue;
        }
    }
}
