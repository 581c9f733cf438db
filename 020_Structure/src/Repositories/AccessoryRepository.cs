/*
 * Reads and writes accessory, combination and modification data through the base class's query
 * helpers. Every id list comes through GetIds, and node work is delegated to a StructureRepository
 * resolved from Locator on each call. The transaction flag is passed unchanged to every query a
 * method runs. The public luminaire and lamp methods differ only in the node-kind pair they hand
 * to a shared private helper. That helper joins with Node, so a row whose product node is of the
 * other kind is neither read, written nor deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;
using Dial.Security.Cryptography;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Accessories, their combinations and the modifications a combination makes to a product.
    /// An accessory is a node below the geometry equipment list (sub type Accessory for luminaire
    /// accessories, Lamp for lamp accessories); deleting one marks it deleted (LibraryNodes). A
    /// combination is one AccessoryCombinations row per accessory (same ID, its Hash, the
    /// accessory's SortNo). A product's combination is an ArticleAccessoryModifications row
    /// (ArticleNodeId, CombinationID, ModificationNodeID, -1 for none); the luminaire variants
    /// act on article nodes, the lamp variants on lamp nodes, so a node of the other kind is
    /// never matched.
    /// </summary>
    internal class AccessoryRepository : DataRepository
    {
        /// <summary>
        /// ModificationNodeID of a product's combination without modification.
        /// </summary>
        private const int NoModification = -1;

        /// <summary>
        /// Article nodes of the default sub type, which are the luminaire products. The private
        /// helpers turn this pair into the NodeTypeID and NodeSubTypeID parameters.
        /// </summary>
        private static readonly (int NodeType, int NodeSubType) Luminaire = ((int)NodeTypes.Article, (int)NodeSubTypes.Default);
        /// <summary>
        /// Geometry nodes of the lamp sub type. Their ids are stored in the same ArticleNodeId
        /// column as luminaires, and only this pair tells the two kinds apart.
        /// </summary>
        private static readonly (int NodeType, int NodeSubType) Lamp = ((int)NodeTypes.Geometry, (int)NodeSubTypes.Lamp);

        public AccessoryRepository(DBI dbi) : base(dbi)
        {
        }

        #region Accessories

        /// <summary>
        /// ID -1 creates the accessory node (with the accessory's sub type) below the equipment
        /// list; any other ID rewrites its information and texts. Returns the node id.
        /// </summary>
        public int SaveAccessory(Accessory accessory, bool transaction)
        {
            // SaveNode writes a newly created id back into the accessory object, so the caller's
            // object holds the node id as well as the return value.
            return SaveNode(accessory, NodeTypes.Accessory, true, transaction);
        }

        /// <summary>
        /// Null when the node is no accessory. Texts are read in language 0.
        /// </summary>
        public Accessory GetAccessory(int nodeId, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // Checking the node type first means an id of some other node gives null, not an
            // accessory filled with that node's information.
            if (structureRepository.GetNodeTypeId(nodeId, transaction) != (int)NodeTypes.Accessory)
            {
                return null;
            }

            return new Accessory
            {
                ID = nodeId,
                NodeSubType = structureRepository.GetNodeSubTypeId(nodeId, transaction),
                Infos = structureRepository.GetInformationList(nodeId, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeId, 0, transaction)
            };
        }

        /// <summary>
        /// Marks the accessory deleted. With DBA.CleanUpAfterAccessoryDeletion set, every
        /// combination holding it is deleted too (DeleteAccessoryCombination).
        /// </summary>
        public void DeleteAccessory(int nodeId, bool transaction)
        {
            LibraryNodes.MarkDeleted(Locator.Resolve<StructureRepository>(), nodeId, transaction);
            if (DBA.CleanUpAfterAccessoryDeletion)
            {
                var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new OleDatabaseCommandParameter("AccessoryNodeID", OleDbType.Integer, nodeId)
                };
                // DISTINCT visits each combination once, even if the accessory appears in it
                // several times. DeleteAccessoryCombination then removes every row of that
                // combination, including the rows of other accessories in it, and every product's
                // use of it.
                foreach (int combiId in GetIds("SELECT DISTINCT ID FROM AccessoryCombinations WHERE AccessoryNodeID=[AccessoryNodeID:]", parameters, transaction))
                {
                    DeleteAccessoryCombination(combiId, transaction);
                }
            }
        }

        public List<int> GetLuminaireAccessoriesByType(AccessoryType accessoryType, bool transaction)
        {
            return GetAccessoriesByType((int)NodeSubTypes.Accessory, accessoryType, transaction);
        }

        public List<int> GetLampAccessoriesByType(AccessoryType accessoryType, bool transaction)
        {
            return GetAccessoriesByType((int)NodeSubTypes.Lamp, accessoryType, transaction);
        }

        private List<int> GetAccessoriesByType(int nodeSubType, AccessoryType accessoryType, bool transaction)
        {
            // Accessory types are stored as information rows. The enum is converted to int and
            // then to double to match Information.NumericContent, so type 3 is compared as 3.0.
            // Only information with DialDefined=1 counts.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Accessory),
                new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, nodeSubType),
                new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, (int)InfoTypes.AccessoryType),
                new OleDatabaseCommandParameter("AccessoryType", OleDbType.Double, (double)(int)accessoryType)
            };
            // The inner joins drop any accessory that has no matching accessory-type information.
            // Ids come back ascending.
            return GetIds("SELECT Node.ID FROM (Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) INNER JOIN Information ON InformationLink.ChildID = Information.ID" +
                " WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND Information.DialDefined=1 AND Information.InformationTypeID=[InfoType:] AND Information.NumericContent=[AccessoryType:] ORDER BY Node.ID", parameters, transaction);
        }

        /// <summary>
        /// The products (nodes) that have a combination holding the accessory.
        /// </summary>
        public List<int> GetArticlesToAccessory(int accessoryNodeId, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("AccessoryNodeID", OleDbType.Integer, accessoryNodeId)
            };
            // DISTINCT makes each product count once, even when it has several combinations
            // holding the accessory. There is no node-kind filter, so luminaires and lamps are
            // counted together.
            return GetIds("SELECT DISTINCT ArticleAccessoryModifications.ArticleNodeId FROM ArticleAccessoryModifications INNER JOIN AccessoryCombinations ON ArticleAccessoryModifications.CombinationID = AccessoryCombinations.ID" +
                " WHERE AccessoryCombinations.AccessoryNodeID=[AccessoryNodeID:] ORDER BY ArticleAccessoryModifications.ArticleNodeId", parameters, transaction);
        }

        public int GetUsedCountOfAccessory(int accessoryNodeId, bool transaction)
        {
            // Loads the whole product list just to count it. The count is of distinct products,
            // not of links.
            return GetArticlesToAccessory(accessoryNodeId, transaction).Count;
        }

        /// <summary>
        /// Luminaire accessories not marked deleted (LibraryNodes.GetList), Used being the number
        /// of products using them.
        /// </summary>
        public DataTable GetAccessoryList(int langID, bool transaction)
        {
            // CountUses fills the Used column, so the table from LibraryNodes.GetList must already
            // have ID and Used columns.
            return CountUses(LibraryNodes.GetList(this, NodeTypes.Accessory, (int)NodeSubTypes.Accessory, langID, false, transaction), transaction);
        }

        public DataTable GetLampAccessoryList(int langID, bool transaction)
        {
            return CountUses(LibraryNodes.GetList(this, NodeTypes.Accessory, (int)NodeSubTypes.Lamp, langID, false, transaction), transaction);
        }

        /// <summary>
        /// Accessories of both kinds that are marked deleted.
        /// </summary>
        public DataTable GetDeletedAccessoriesList(int langID, bool transaction)
        {
            return CountUses(LibraryNodes.GetList(this, NodeTypes.Accessory, -1, langID, true, transaction), transaction);
        }

        private DataTable CountUses(DataTable table, bool transaction)
        {
            foreach (DataRow row in table.Rows)
            {
                // Runs one query per row, so a list of n accessories costs n extra queries. The
                // passed table is changed in place and returned as the same instance.
                row["Used"] = GetUsedCountOfAccessory(Convert.ToInt32(row["ID"]), transaction);
            }
            return table;
        }

        /// <summary>
        /// The rows of ArticleRepository.GetLuminaireTableWithoutStatusOrderBy of the articles that
        /// have an accessory combination.
        /// </summary>
        public DataTable GetLuminaireWithAccessoryTableWithoutStatusOrderBy(ArticleStatus articleStatus, string orderByField, bool transaction)
        {
            DataTable table = Locator.Resolve<ArticleRepository>().GetLuminaireTableWithoutStatusOrderBy(articleStatus, orderByField, transaction);
            // Rows are removed from the table the article repository returned; no copy is made.
            return KeepProductsWithCombination(table, "ArticleNodeID", transaction);
        }

        /// <summary>
        /// The rows of LampRepository.GetLampTableWithoutStatusOrderBy of the lamps that have an
        /// accessory combination.
        /// </summary>
        public DataTable GetLampWithAccessoryTableWithoutStatus()
        {
            // Both the lamp table and the filter run with transaction false, whatever the caller's
            // state.
            DataTable table = Locator.Resolve<LampRepository>().GetLampTableWithoutStatusOrderBy(false);
            return KeepProductsWithCombination(table, "LampNodeID", false);
        }

        private DataTable KeepProductsWithCombination(DataTable table, string idColumn, bool transaction)
        {
            // The set holds every product with any combination, luminaire or lamp alike. The
            // filter therefore relies on the id column holding only ids of the table's own kind.
            HashSet<int> products = new HashSet<int>(GetIds("SELECT DISTINCT ArticleNodeId FROM ArticleAccessoryModifications", null, transaction));
            // Walking backwards keeps the indexes of rows not yet visited valid when a row is
            // removed.
            for (int i = table.Rows.Count - 1; i >= 0; i--)
            {
                if (!products.Contains(Convert.ToInt32(table.Rows[i][idColumn])))
                {
                    table.Rows.RemoveAt(i);
                }
            }
            return table;
        }

        #endregion

        #region Combinations

        /// <summary>
        /// The MD5 digest of the accessory ids joined by commas, in their order when it matters,
        /// else sorted, so that the same accessories in any order give the same hash.
        /// </summary>
        public string ComputeAccessoryCombinationHash(IEnumerable<int> accessoryNodeIds, bool accessoryOrderMatters)
        {
            // Example: ids 7,3,5 with order not mattering are joined as "3,5,7", the same text as
            // for 5,7,3. With order mattering they stay "7,3,5" and give a different hash.
            IEnumerable<int> ids = accessoryOrderMatters ? accessoryNodeIds : accessoryNodeIds.OrderBy(id => id);
            return MD5Hash.ComputeHash(string.Join(",", ids));
        }

        /// <summary>
        /// The id of the combination with this hash, or -1.
        /// </summary>
        public int GetAccessoryCombination(string hash, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("Hash", OleDbType.VarWChar, hash)
            };
            List<int> ids = GetIds("SELECT ID FROM AccessoryCombinations WHERE Hash=[Hash:]", parameters, transaction);
            // All rows of a combination share its ID, so the first row is enough.
            return ids.Count > 0 ? ids[0] : -1;
        }

        /// <summary>
        /// A combination of the same accessories (by hash) is reused; else a new one is stored
        /// under the next free id, its accessories numbered in the order the hash takes them.
        /// Returns the combination's id.
        /// </summary>
        public int SaveAccessoryCombination(List<int> accessoryIds, bool accessoryOrderMatters, bool transaction)
        {
            string hash = ComputeAccessoryCombinationHash(accessoryIds, accessoryOrderMatters);
            int combiId = GetAccessoryCombination(hash, transaction);
            // Reuse depends only on the hash. The same accessories give back the existing id and
            // write nothing.
            if (combiId != -1)
            {
                return combiId;
            }

            // One id is taken before any insert and shared by every row of the new combination.
            combiId = Locator.Resolve<StructureRepository>().GetNextFreeId("AccessoryCombinations", transaction);
            // Sorted exactly as the hash sorts them, so SortNo follows the order of the hashed
            // text. Example: 7,3,5 unordered are stored as 3 (SortNo 0), 5 (1) and 7 (2).
            List<int> ids = accessoryOrderMatters ? accessoryIds : accessoryIds.OrderBy(id => id).ToList();
            for (int sortNo = 0; sortNo < ids.Count; sortNo++)
            {
                var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new OleDatabaseCommandParameter("ID", OleDbType.Integer, combiId),
                    new OleDatabaseCommandParameter("Hash", OleDbType.VarWChar, hash),
                    new OleDatabaseCommandParameter("AccessoryNodeID", OleDbType.Integer, ids[sortNo]),
                    new OleDatabaseCommandParameter("SortNo", OleDbType.Integer, sortNo)
                };
                // Each insert must affect exactly one row, or an exception is thrown. Rows
                // inserted before that failure are not removed here.
                if (ExecuteDBNonQuery("INSERT INTO AccessoryCombinations (ID, Hash, AccessoryNodeID, SortNo) VALUES ([ID:], [Hash:], [AccessoryNodeID:], [SortNo:])", parameters, transaction) != 1)
                {
                    throw new Exception("Save AccessoryCombination failed");
                }
            }
            return combiId;
        }

        /// <summary>
        /// The accessories of the combination in their order.
        /// </summary>
        public List<int> GetAccessoriesFromCombination(int combiId, bool transaction)
        {
            // ORDER BY SortNo gives back the stored order. For a combination where order does not
            // matter, that is ascending id order.
            return GetIds("SELECT AccessoryNodeID FROM AccessoryCombinations WHERE ID=[ID:] ORDER BY SortNo", IdParameter(combiId), transaction);
        }

        /// <summary>
        /// Removes the combination and every product's use of it; the modifications stay.
        /// </summary>
        public void DeleteAccessoryCombination(int combiId, bool transaction)
        {
            // Product links go first, so no product row is left pointing at a combination that no
            // longer exists. The ModificationNodeID nodes those links named are not touched.
            ExecuteDBNonQuery("DELETE FROM ArticleAccessoryModifications WHERE CombinationID=[ID:]", IdParameter(combiId), transaction);
            ExecuteDBNonQuery("DELETE FROM AccessoryCombinations WHERE ID=[ID:]", IdParameter(combiId), transaction);
        }

        public List<int> GetAccessoryCombinationsFromSelectedLuminaire(int articleNodeId, bool transaction)
        {
            // The single-id overloads wrap the id in a one-element list and share the list query.
            return GetCombinationsOfProducts(Luminaire, new List<int> { articleNodeId }, transaction);
        }

        public List<int> GetAccessoryCombinationsFromSelectedLuminaire(List<int> articleNodeIds, bool transaction)
        {
            return GetCombinationsOfProducts(Luminaire, articleNodeIds, transaction);
        }

        public List<int> GetAccessoryCombinationsFromSelectedLamp(int lampNodeId, bool transaction)
        {
            return GetCombinationsOfProducts(Lamp, new List<int> { lampNodeId }, transaction);
        }

        public List<int> GetAccessoryCombinationsFromSelectedLamp(List<int> lampNodeIds, bool transaction)
        {
            return GetCombinationsOfProducts(Lamp, lampNodeIds, transaction);
        }

        /// <summary>
        /// The combinations any of the products has, each once, by id.
        /// </summary>
        private List<int> GetCombinationsOfProducts((int NodeType, int NodeSubType) product, List<int> productNodeIds, bool transaction)
        {
            // Returning early avoids building an IN () with no values, which is no valid SQL.
            if (productNodeIds.Count == 0)
            {
                return new List<int>();
            }

            var parameters = ProductParameters(product);
            var placeholders = new List<string>();
            // Each product id gets its own named parameter, so the ids never enter the SQL text.
            // Example: two ids give "IN ([ProductID0:], [ProductID1:])" plus the parameters
            // ProductID0 and ProductID1.
            for (int i = 0; i < productNodeIds.Count; i++)
            {
                parameters.Add(new OleDatabaseCommandParameter("ProductID" + i, OleDbType.Integer, productNodeIds[i]));
                placeholders.Add("[ProductID" + i + ":]");
            }
            return GetIds("SELECT DISTINCT ArticleAccessoryModifications.CombinationID FROM ArticleAccessoryModifications INNER JOIN Node ON ArticleAccessoryModifications.ArticleNodeId = Node.ID" +
                " WHERE ArticleAccessoryModifications.ArticleNodeId IN (" + string.Join(", ", placeholders) + ") AND Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] ORDER BY ArticleAccessoryModifications.CombinationID", parameters, transaction);
        }

        public int GetLuminaireAccessoryCombinationUseCount(int combiId, bool transaction)
        {
            return GetCombinationUseCount(Luminaire, combiId, transaction);
        }

        public int GetLampAccessoryCombinationUseCount(int combiId, bool transaction)
        {
            return GetCombinationUseCount(Lamp, combiId, transaction);
        }

        private int GetCombinationUseCount((int NodeType, int NodeSubType) product, int combiId, bool transaction)
        {
            var parameters = ProductParameters(product);
            parameters.Add(new OleDatabaseCommandParameter("CombinationID", OleDbType.Integer, combiId));
            // Count(*) always returns one row, so Rows[0] exists even when nothing matches and the
            // result is then 0. The count is of link rows for the given kind only.
            using (DataTable table = ExecuteDBQuery("SELECT Count(*) AS UseCount FROM ArticleAccessoryModifications INNER JOIN Node ON ArticleAccessoryModifications.ArticleNodeId = Node.ID" +
                " WHERE ArticleAccessoryModifications.CombinationID=[CombinationID:] AND Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]", parameters, transaction))
            {
                return Convert.ToInt32(table.Rows[0]["UseCount"]);
            }
        }

        #endregion

        #region Combinations of products

        public bool HasLuminaireAccessoryCombination(int articleNodeId, int combiId, bool transaction)
        {
            // True when at least one link row exists for this product, of this kind, with this
            // combination.
            return GetModificationNodeIds(Luminaire, articleNodeId, combiId, transaction).Count > 0;
        }

        public bool HasLampAccessoryCombination(int articleNodeId, int combiId, bool transaction)
        {
            return GetModificationNodeIds(Lamp, articleNodeId, combiId, transaction).Count > 0;
        }

        /// <summary>
        /// -1 when the article has no modification for the combination, or not the combination.
        /// </summary>
        public int GetModificationNodeIdForLuminaire(int articleNodeId, int combiId, bool transaction)
        {
            // A stored link without modification also holds -1, so this result cannot tell "no
            // modification" from "no combination". HasLuminaireAccessoryCombination tells them
            // apart. With several rows, the first one returned wins.
            return GetModificationNodeIds(Luminaire, articleNodeId, combiId, transaction).DefaultIfEmpty(NoModification).First();
        }

        public int GetModificationNodeIdForLamp(int articleNodeId, int combiId, bool transaction)
        {
            return GetModificationNodeIds(Lamp, articleNodeId, combiId, transaction).DefaultIfEmpty(NoModification).First();
        }

        private List<int> GetModificationNodeIds((int NodeType, int NodeSubType) product, int productNodeId, int combiId, bool transaction)
        {
            // The join with Node makes a node of the wrong kind yield an empty list. For example,
            // a lamp id passed through the luminaire variant matches nothing.
            return GetIds("SELECT ArticleAccessoryModifications.ModificationNodeID FROM ArticleAccessoryModifications INNER JOIN Node ON ArticleAccessoryModifications.ArticleNodeId = Node.ID" +
                " WHERE ArticleAccessoryModifications.ArticleNodeId=[ArticleNodeId:] AND ArticleAccessoryModifications.CombinationID=[CombinationID:] AND Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]",
                PairParameters(product, productNodeId, combiId), transaction);
        }

        /// <summary>
        /// Gives the article the combination without modification. False when the node is no
        /// article.
        /// </summary>
        public bool SaveLuminaireAccessoryCombiModification(int articleNodeId, int combiId, bool transaction)
        {
            // Stores -1 as ModificationNodeID, which every reader of the table treats as "no
            // modification".
            return SaveCombiModification(Luminaire, articleNodeId, combiId, NoModification, transaction);
        }

        public bool SaveLuminaireAccessoryCombiModification(int articleNodeId, int combiId, int modificationId, bool transaction)
        {
            return SaveCombiModification(Luminaire, articleNodeId, combiId, modificationId, transaction);
        }

        public bool SaveLampAccessoryCombiModification(int articleNodeId, int combiId, bool transaction)
        {
            return SaveCombiModification(Lamp, articleNodeId, combiId, NoModification, transaction);
        }

        public bool SaveLampAccessoryCombiModification(int articleNodeId, int combiId, int modificationId, bool transaction)
        {
            return SaveCombiModification(Lamp, articleNodeId, combiId, modificationId, transaction);
        }

        /// <summary>
        /// A product that has the combination already gets the modification in place of its old
        /// one. The row is written only for a node of the product's kind.
        /// </summary>
        private bool SaveCombiModification((int NodeType, int NodeSubType) product, int productNodeId, int combiId, int modificationId, bool transaction)
        {
            // An existing link is updated instead of inserted, so this method never gives a
            // product a second row for the same combination.
            if (GetModificationNodeIds(product, productNodeId, combiId, transaction).Count > 0)
            {
                return UpdateModificationLink(product, productNodeId, combiId, modificationId, transaction);
            }

            var parameters = PairParameters(product, productNodeId, combiId);
            parameters.Add(new OleDatabaseCommandParameter("ModificationNodeID", OleDbType.Integer, modificationId));
            // INSERT ... SELECT from Node writes a row only when the node exists and is of the
            // given kind; otherwise no row is inserted and false is returned. Example: a lamp id
            // passed to the luminaire variant inserts 0 rows and returns false.
            return ExecuteDBNonQuery("INSERT INTO ArticleAccessoryModifications (ArticleNodeId, CombinationID, ModificationNodeID) SELECT Node.ID, [CombinationID:], [ModificationNodeID:] FROM Node" +
                " WHERE Node.ID=[ArticleNodeId:] AND Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]", parameters, transaction) == 1;
        }

        public bool UpdateLuminaireModificationLink(int articleNodeId, int combiId, int modificationId, bool transaction)
        {
            return UpdateModificationLink(Luminaire, articleNodeId, combiId, modificationId, transaction);
        }

        public bool UpdateLampModificationLink(int articleNodeId, int combiId, int modificationId, bool transaction)
        {
            return UpdateModificationLink(Lamp, articleNodeId, combiId, modificationId, transaction);
        }

        /// <summary>
        /// False when the product does not have the combination.
        /// </summary>
        private bool UpdateModificationLink((int NodeType, int NodeSubType) product, int productNodeId, int combiId, int modificationId, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ModificationNodeID", OleDbType.Integer, modificationId)
            };
            parameters.AddRange(PairParameters(product, productNodeId, combiId));
            // The IN subquery limits the update to nodes of the given kind. It returns true when
            // at least one row changed, and every row of the pair is set to the new modification.
            return ExecuteDBNonQuery("UPDATE ArticleAccessoryModifications SET ModificationNodeID=[ModificationNodeID:] WHERE ArticleNodeId=[ArticleNodeId:] AND CombinationID=[CombinationID:]" +
                " AND ArticleNodeId IN (SELECT Node.ID FROM Node WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:])", parameters, transaction) > 0;
        }

        public void DeleteLuminaireAccessoryCombination(int articleNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction)
        {
            DeleteProductCombination(Luminaire, articleNodeId, combiId, deleteCombination, deleteModifications, transaction);
        }

        public void DeleteLampAccessoryCombination(int articleNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction)
        {
            DeleteProductCombination(Lamp, articleNodeId, combiId, deleteCombination, deleteModifications, transaction);
        }

        /// <summary>
        /// Takes the combination from the product; deleteModifications also deletes its
        /// modification node, deleteCombination the combination itself (DeleteAccessoryCombination).
        /// </summary>
        private void DeleteProductCombination((int NodeType, int NodeSubType) product, int productNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction)
        {
            // The modification ids are read before the links are deleted, because afterwards the
            // rows naming them are gone.
            List<int> modificationIds = GetModificationNodeIds(product, productNodeId, combiId, transaction);
            ExecuteDBNonQuery("DELETE FROM ArticleAccessoryModifications WHERE ArticleNodeId=[ArticleNodeId:] AND CombinationID=[CombinationID:]" +
                " AND ArticleNodeId IN (SELECT Node.ID FROM Node WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:])", PairParameters(product, productNodeId, combiId), transaction);

            if (deleteModifications)
            {
                // -1 names no node, so it is skipped.
                foreach (int modificationId in modificationIds.Where(id => id != NoModification))
                {
                    // DeleteModification also resets to -1 the links of any other product that
                    // used the same modification.
                    DeleteModification(modificationId, transaction);
                }
            }
            if (deleteCombination)
            {
                // This removes the combination for every product, not only this one, along with
                // all their links.
                DeleteAccessoryCombination(combiId, transaction);
            }
        }

        #endregion

        #region Modifications

        /// <summary>
        /// Null when the node is no modification. Texts are read in language 0.
        /// </summary>
        public Modification GetModification(int nodeId, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // A node of another type gives null, as in GetAccessory.
            if (structureRepository.GetNodeTypeId(nodeId, transaction) != (int)NodeTypes.Modification)
            {
                return null;
            }

            return new Modification
            {
                ID = nodeId,
                NodeSubType = structureRepository.GetNodeSubTypeId(nodeId, transaction),
                Infos = structureRepository.GetInformationList(nodeId, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeId, 0, transaction)
            };
        }

        /// <summary>
        /// Like SaveAccessory, for a modification of its own.
        /// </summary>
        public int SaveModification(Modification mod, bool transaction)
        {
            // True links a new modification below the equipment list, just as a new accessory is
            // linked.
            return SaveNode(mod, NodeTypes.Modification, true, transaction);
        }

        /// <summary>
        /// Null when the node is no modification combination. Its modifications in their order.
        /// </summary>
        public ModificationCombi GetModificationCombi(int nodeId, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            if (structureRepository.GetNodeTypeId(nodeId, transaction) != (int)NodeTypes.ModificationCombi)
            {
                return null;
            }

            return new ModificationCombi
            {
                ID = nodeId,
                NodeSubType = structureRepository.GetNodeSubTypeId(nodeId, transaction),
                Infos = structureRepository.GetInformationList(nodeId, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeId, 0, transaction),
                Modifications = structureRepository.GetSubNodes(nodeId, (int)NodeTypes.Modification, transaction).Select(node => GetModification(node.Id, transaction)).ToList()
            };
        }

        /// <summary>
        /// Saves the combination like SaveAccessory and its modifications below it in their order;
        /// modifications no longer in the list are unlinked.
        /// </summary>
        public int SaveModificationCombi(ModificationCombi modCombi, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // Whether the combination is new must be read before SaveNode, because SaveNode
            // replaces an ID of -1 with the new node id.
            bool newCombi = modCombi.ID == -1;
            SaveNode(modCombi, NodeTypes.ModificationCombi, true, transaction);
            if (!newCombi)
            {
                // An existing combination loses all its modification links before they are rebuilt
                // in list order below. Entries dropped from the list end up unlinked, and the new
                // order replaces the old one.
                structureRepository.DeleteNodeLinkByChildNodeType(modCombi.ID, (int)NodeTypes.Modification, transaction);
            }
            for (int sortNo = 0; sortNo < modCombi.Modifications.Count; sortNo++)
            {
                // False keeps member modifications out of the equipment list; they are linked only
                // below the combination. A member with ID -1 is created here and gets its new id.
                int modificationId = SaveNode(modCombi.Modifications[sortNo], NodeTypes.Modification, false, transaction);
                // The list position becomes the link's sort number, which GetModificationCombi
                // reads back through GetSubNodes.
                structureRepository.CreateLinkIfNotExists(modCombi.ID, TableNames.Node, modificationId, TableNames.Node, sortNo, transaction);
            }
            return modCombi.ID;
        }

        /// <summary>
        /// Deletes the modification (or combination of modifications, with its modifications) with
        /// its links; products that had it keep their combination without modification.
        /// </summary>
        public void DeleteModification(int nodeId, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // Recursion deletes child modifications first, each with its own link reset, before
            // the parent node goes.
            foreach (Node modification in structureRepository.GetSubNodes(nodeId, (int)NodeTypes.Modification, transaction))
            {
                DeleteModification(modification.Id, transaction);
            }

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NoModification", OleDbType.Integer, NoModification),
                new OleDatabaseCommandParameter("ModificationNodeID", OleDbType.Integer, nodeId)
            };
            // Products keep their combination rows; only the modification reference is set back to
            // -1.
            ExecuteDBNonQuery("UPDATE ArticleAccessoryModifications SET ModificationNodeID=[NoModification:] WHERE ModificationNodeID=[ModificationNodeID:]", parameters, transaction);
            structureRepository.DeleteAllInfoLinks(nodeId, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(nodeId, transaction);
            structureRepository.DeleteAllNodeLinks(nodeId, transaction);
            structureRepository.DeleteNodeLinks(nodeId, transaction);
            // The node itself is deleted last, after its information, text and node links.
            structureRepository.DeleteNode(nodeId, transaction);
        }

        #endregion

        /// <summary>
        /// ID -1 creates the node with the object's sub type (below the equipment list when asked);
        /// any other ID rewrites its information and texts. Returns the node id.
        /// </summary>
        private int SaveNode(BasicObject basicObject, NodeTypes nodeType, bool linkToEquipmentList, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // ID -1 marks an object not yet stored. The new id is written into the object before
            // the information is saved, so both save calls work with the real node id.
            if (basicObject.ID == -1)
            {
                basicObject.ID = structureRepository.CreateNewNode((int)nodeType, basicObject.NodeSubType, string.Empty, transaction);
                if (linkToEquipmentList)
                {
                    // The link to the equipment list is made with sort number 0.
                    structureRepository.CreateLinkIfNotExists(LibraryNodes.GeometryEquipmentListNodeId, TableNames.Node, basicObject.ID, TableNames.Node, 0, transaction);
                }
            }
            else
            {
                // An existing node's information and text links are dropped and the object's
                // current lists saved anew. Entries removed from the object therefore disappear
                // from the database.
                structureRepository.DeleteAllInfoLinks(basicObject.ID, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(basicObject.ID, transaction);
            }
            structureRepository.SaveInformationList(basicObject, transaction);
            structureRepository.SaveLangDepInfoList(basicObject, transaction);
            return basicObject.ID;
        }

        private static OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> IdParameter(int id)
        {
            // A fresh collection is built on every call, because callers add their own parameters
            // to it.
            return new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, id)
            };
        }

        private static OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> ProductParameters((int NodeType, int NodeSubType) product)
        {
            return new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, product.NodeType),
                new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, product.NodeSubType)
            };
        }

        private static OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> PairParameters((int NodeType, int NodeSubType) product, int productNodeId, int combiId)
        {
            var parameters = ProductParameters(product);
            // The parameter is named ArticleNodeId for lamp nodes too, matching the column that
            // holds both kinds.
            parameters.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, productNodeId));
            parameters.Add(new OleDatabaseCommandParameter("CombinationID", OleDbType.Integer, combiId));
            return parameters;
        }

        /// <summary>
        /// The first column of every row, as ids.
        /// </summary>
        private List<int> GetIds(string statement, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        {
            using (DataTable table = ExecuteDBQuery(statement, parameters, transaction))
            {
                // ToList runs inside the using block, so the rows are read before the table is
                // disposed.
                return table.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row[0])).ToList();
            }
        }
    }
}
