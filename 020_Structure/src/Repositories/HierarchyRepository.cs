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
    /// Hierarchies: a Hierarchy node below the catalogue node (its sub type is the hierarchy's
    /// type, its language a dial-defined LanguageID information), HierarchyItem nodes below it and
    /// below each other in their order, and the groups assigned to each of them linked below it.
    /// An item no longer linked below anything is unassigned until it is deleted.
    /// </summary>
    internal class HierarchyRepository : DataRepository
    {
        /// <summary>
        /// The node hierarchies are linked below, as groups and regions are.
        /// </summary>
        private const int CatalogueNodeId = (int)NodeTypes.Catalogue;

        public HierarchyRepository(DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// ID -1 creates the hierarchy (and items with ID -1); any other ID rewrites it. Its
        /// texts, items and group assignments follow the object; items left out become unassigned.
        /// Returns the hierarchy's id.
        /// </summary>
        public int SaveHierarchy(Hierarchy hierarchy, NodeSubTypes hierarchyType, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            hierarchy.NodeSubType = (int)hierarchyType;
            // Stored even when it is 0, so that GetHierarchyByLangID finds it.
            hierarchy.LanguageID = hierarchy.LanguageID;
            if (hierarchy.ID == -1)
            {
                hierarchy.ID = structureRepository.CreateNewNode((int)NodeTypes.Hierarchy, hierarchy.NodeSubType, string.Empty, transaction);
                structureRepository.CreateLinkIfNotExists(CatalogueNodeId, TableNames.Node, hierarchy.ID, TableNames.Node, 0, transaction);
            }
            else
            {
                ClearNode(hierarchy.ID, transaction);
            }
            SaveContent(hierarchy, transaction);
            return hierarchy.ID;
        }

        private void SaveContent(Hierarchy node, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            structureRepository.SaveInformationList(node, transaction);
            structureRepository.SaveLangDepInfoList(node, transaction);
            for (int sortNo = 0; sortNo < node.Items.Count; sortNo++)
            {
                Hierarchy item = node.Items[sortNo];
                if (item.ID == -1)
                {
                    item.ID = structureRepository.CreateNewNode((int)NodeTypes.HierarchyItem, item.NodeSubType, string.Empty, transaction);
                }
                else
                {
                    ClearNode(item.ID, transaction);
                }
                structureRepository.CreateLinkIfNotExists(node.ID, TableNames.Node, item.ID, TableNames.Node, sortNo, transaction);
                SaveContent(item, transaction);
            }
            for (int sortNo = 0; sortNo < node.GroupIds.Count; sortNo++)
            {
                structureRepository.CreateLinkIfNotExists(node.ID, TableNames.Node, node.GroupIds[sortNo], TableNames.Node, sortNo, transaction);
            }
        }

        /// <summary>
        /// Unlinks the node's information, texts, items and groups.
        /// </summary>
        private void ClearNode(int nodeId, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            structureRepository.DeleteAllInfoLinks(nodeId, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(nodeId, transaction);
            structureRepository.DeleteNodeLinkByChildNodeType(nodeId, (int)NodeTypes.HierarchyItem, transaction);
            structureRepository.DeleteNodeLinkByChildNodeType(nodeId, (int)NodeType.Group, transaction);
        }

        /// <summary>
        /// A hierarchy or an item with everything below it, texts in the hierarchy's language;
        /// null when the node is neither.
        /// </summary>
        public Hierarchy GetHierarchy(int hierarchyNodeID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            int nodeType = structureRepository.GetNodeTypeId(hierarchyNodeID, transaction);
            if (nodeType != (int)NodeTypes.Hierarchy && nodeType != (int)NodeTypes.HierarchyItem)
            {
                return null;
            }

            Hierarchy hierarchy = new Hierarchy
            {
                ID = hierarchyNodeID,
                NodeType = nodeType,
                NodeSubType = structureRepository.GetNodeSubTypeId(hierarchyNodeID, transaction),
                Infos = structureRepository.GetInformationList(hierarchyNodeID, transaction)
            };
            ReadContent(hierarchy, hierarchy.LanguageID, transaction);
            return hierarchy;
        }

        private void ReadContent(Hierarchy node, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            node.LangDepInfos = structureRepository.GetLanguageDependentInformationList(node.ID, langID, transaction);
            node.GroupIds = structureRepository.GetSubNodes(node.ID, (int)NodeType.Group, transaction).Select(group => group.Id).ToList();
            node.Items = new List<Hierarchy>();
            foreach (Node itemNode in structureRepository.GetSubNodes(node.ID, (int)NodeTypes.HierarchyItem, transaction))
            {
                Hierarchy item = new Hierarchy
                {
                    ID = itemNode.Id,
                    NodeType = (int)NodeTypes.HierarchyItem,
                    NodeSubType = (int)itemNode.SubType,
                    SortNo = node.Items.Count,
                    Infos = structureRepository.GetInformationList(itemNode.Id, transaction)
                };
                ReadContent(item, langID, transaction);
                node.Items.Add(item);
            }
        }

        /// <summary>
        /// The hierarchy of this type and language, or null.
        /// </summary>
        public Hierarchy GetHierarchyByLangID(int langID, NodeSubTypes hierarchyType, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Hierarchy),
                new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, (int)hierarchyType),
                new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, (int)InfoTypes.LanguageID),
                new OleDatabaseCommandParameter("LangID", OleDbType.Double, (double)langID)
            };

            List<int> ids = GetIds("SELECT Node.ID FROM (Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) INNER JOIN Information ON InformationLink.ChildID = Information.ID" +
                " WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND Information.DialDefined=1 AND Information.InformationTypeID=[InfoType:] AND Information.NumericContent=[LangID:] ORDER BY Node.ID", parameters, transaction);
            return ids.Count > 0 ? GetHierarchy(ids[0], transaction) : null;
        }

        /// <summary>
        /// The items directly below the node, in their order.
        /// </summary>
        public List<int> GetHierarchyChildIds(int parentId, bool transaction)
        {
            return Locator.Resolve<StructureRepository>().GetSubNodes(parentId, (int)NodeTypes.HierarchyItem, transaction).Select(node => node.Id).ToList();
        }

        /// <summary>
        /// Every group assigned to a hierarchy or an item, once.
        /// </summary>
        public List<int> GetGroupsUsedInHierarchies(bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("HierarchyType", OleDbType.Integer, (int)NodeTypes.Hierarchy),
                new OleDatabaseCommandParameter("ItemType", OleDbType.Integer, (int)NodeTypes.HierarchyItem),
                new OleDatabaseCommandParameter("GroupType", OleDbType.Integer, (int)NodeType.Group)
            };
            return GetIds("SELECT DISTINCT NodeLink.ChildID FROM (NodeLink INNER JOIN Node AS ParentNode ON NodeLink.ParentID = ParentNode.ID) INNER JOIN Node AS GroupNode ON NodeLink.ChildID = GroupNode.ID" +
                " WHERE (ParentNode.NodeTypeID=[HierarchyType:] OR ParentNode.NodeTypeID=[ItemType:]) AND GroupNode.NodeTypeID=[GroupType:] ORDER BY NodeLink.ChildID", parameters, transaction);
        }

        /// <summary>
        /// Items linked below nothing.
        /// </summary>
        public List<int> GetUnassignedTopHierarchyItems(bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ItemType", OleDbType.Integer, (int)NodeTypes.HierarchyItem)
            };
            return GetIds("SELECT Node.ID FROM Node LEFT JOIN NodeLink ON Node.ID = NodeLink.ChildID WHERE Node.NodeTypeID=[ItemType:] AND NodeLink.ChildID IS NULL ORDER BY Node.ID", parameters, transaction);
        }

        /// <summary>
        /// The unassigned top items and every item below them.
        /// </summary>
        public List<int> GetUnassignedHierarchyItems(bool transaction)
        {
            List<int> items = GetUnassignedTopHierarchyItems(transaction);
            for (int i = 0; i < items.Count; i++)
            {
                items.AddRange(GetHierarchyChildIds(items[i], transaction).Where(id => !items.Contains(id)).ToList());
            }
            return items;
        }

        /// <summary>
        /// Deletes the hierarchy and all its items.
        /// </summary>
        public void DeleteHierarchy(int hierarchyNodeID, bool transaction)
        {
            List<int> nodes = new List<int> { hierarchyNodeID };
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes.AddRange(GetHierarchyChildIds(nodes[i], transaction).Where(id => !nodes.Contains(id)).ToList());
            }
            DeleteHierarchyItemsByID(nodes, transaction);
        }

        /// <summary>
        /// Deletes these nodes with their links; items below them become unassigned.
        /// </summary>
        public void DeleteHierarchyItemsByID(List<int> hierarchyItemIDs, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            foreach (int id in hierarchyItemIDs)
            {
                structureRepository.DeleteAllInfoLinks(id, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(id, transaction);
                structureRepository.DeleteAllNodeLinks(id, transaction);
                structureRepository.DeleteNodeLinks(id, transaction);
                structureRepository.DeleteNode(id, transaction);
            }
        }

        private List<int> GetIds(string statement, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        {
            using (DataTable table = ExecuteDBQuery(statement, parameters, transaction))
            {
                return table.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row[0])).ToList();
            }
        }
    }
}
