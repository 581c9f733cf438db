using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.Repositories
{
	/// <summary>
	/// Repository for Design Category (DC) functions
	/// </summary>
	class DesignCategoryRepository : DataRepository
	{
		#region construction / destruction

		/// <summary>
		/// default construction
		/// </summary>
		public DesignCategoryRepository(DBI dbi) : base(dbi) { }

		#endregion
		#region retrieval of information

		/// <summary>
		/// Retrieves the directly linked DesignCategories for a given node
		/// </summary>
		/// <param name="nodeID">Database ID of the node</param>
		/// <param name="langID">Language ID</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		/// <returns>List of Design Categories</returns>
		public List<DesignCategory> GetDesignCategoryList(int nodeID, int langID, bool transaction)
		{
			RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

			// Both caches must be on for this path. With only the catalogue cache on, the database
			// query below still runs, and the entries are then served from the object cache.
			if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
			{
				StructureRepository sr = Locator.Resolve<StructureRepository>();
				// The sub-nodes come from the node cache rather than from NodeLink. The order of
				// the result follows GetSubNodes, not a database row order. No sub-nodes gives an
				// empty list.
				List<Node> subNodes = sr.GetSubNodes(nodeID, (int)StructureEnums.NodeTypes.DesignCategory, transaction);
				List<DesignCategory> ddcList = new List<DesignCategory>(subNodes.Count);
				foreach (Node subNode in subNodes)
				{
					DesignCategory ddc = GetDesignCategory(subNode.Id, langID, transaction);
					ddcList.Add(ddc);
				}
				return ddcList;
			}

			OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
			new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
			{
				new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID),
				new OleDatabaseCommandParameter("DCNodeTypeID", OleDbType.Integer, (int)NodeTypes.DesignCategory)
			};

			using DataTable table = ExecuteDBQuery("SELECT DCNode.ID\n            FROM (Node AS ArticleNode INNER JOIN NodeLink ON ArticleNode.ID = NodeLink.ParentID) INNER JOIN Node AS DCNode ON NodeLink.ChildID = DCNode.ID\n            WHERE ArticleNode.ID=[NodeID:] AND DCNode.NodeTypeID=[DCNodeTypeID:]", parameters, transaction);
			int count = table.Rows.Count;
			List<DesignCategory> dcList = new List<DesignCategory>(count);

			for (int i = 0; i < count; i++)
			{
				int dcID = System.Convert.ToInt32(table.Rows[i]["ID"]);
				DesignCategory dc = GetDesignCategory(dcID, langID, transaction);
				dcList.Add(dc);
			}

			return dcList;
		}

		/// <summary>
		/// Retrieves the detailed information of a given design category
		/// </summary>
		/// <param name="nodeID">Database ID of the design category</param>
		/// <param name="langID">Language ID</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		/// <returns>Design category (if existing) or null</returns>
		public DesignCategory GetDesignCategory(int nodeID, int langID, bool transaction)
		{
			string cacheKey = "designCategory_" + nodeID.ToString() + "_" + langID.ToString();
			StructureRepository sr = Locator.Resolve<StructureRepository>();
			RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();
			// The cache key holds the node ID and the language ID, so a hit returns the object
			// stored first for this ID and language. The returned object is the shared
			// cached instance, not a copy.
			if (repositoryStorage.UseCatalogueCache && repositoryStorage.ObjectCache.TryGetItem(cacheKey, out var item))
			{
				DesignCategory ddc = (DesignCategory)item;
				// Slot 0 counts cache hits and slot 1 counts items added after a miss. Keep the
				// two indices consistent with whatever reads ObjectCacheStats.
				repositoryStorage.ObjectCacheStats[0]++;
				return ddc;
			}
			DesignCategory newItem = new DesignCategory()
			{
				ID = nodeID,
				NodeSubType = sr.GetNodeSubTypeId(nodeID, transaction),
				Infos = sr.GetInformationList(nodeID, transaction),
				LangDepInfos = sr.GetLanguageDependentInformationList(nodeID, langID, transaction)
			};
			// Items are stored only while the catalogue cache is on. With it off, every call runs
			// the three structure lookups again.
			if (repositoryStorage.UseCatalogueCache)
			{
				repositoryStorage.ObjectCache.Add(cacheKey, newItem);
				repositoryStorage.ObjectCacheStats[1]++;
			}
			return newItem;
		}

		/// <summary>
		/// Retrieves the detailed information of a given design category and design index
		/// </summary>
		/// <param name="dxID">Database ID of the design index</param>
		/// <param name="dcID">Database ID of the design category</param>
		/// <param name="langID">Language ID</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		/// <returns>Design category (if existing) or null</returns>
		public DesignCategory? GetDesignCategory(int dxID, int dcID, int langID, bool transaction)
		{
			StructureRepository sr = Locator.Resolve<StructureRepository>();
			OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
				new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
			{
				new OleDatabaseCommandParameter("InfoTypeID", OleDbType.Integer, (int)InfoTypes.DesignIndex),
				new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.DesignCategory),
				new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, dcID),
				new OleDatabaseCommandParameter("DXID", OleDbType.Integer, dxID)
			};
			// This version never reads or fills the object cache and builds a new object on each
			// call. If several nodes match, only the first row returned is used.
			using (DataTable table = ExecuteDBQuery("SELECT Node.ID\n            FROM Information INNER JOIN (Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) ON Information.ID = InformationLink.ChildID\n            WHERE Information.DialDefined=1 AND Information.InformationTypeID=[InfoTypeID:] AND Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]\n            AND Information.NumericContent=[DXID:]", parameters, transaction))
			{
				if (table.Rows.Count > 0)
				{
					int nodeId = System.Convert.ToInt32(table.Rows[0]["ID"]);
					return new DesignCategory()
					{
						ID = nodeId,
						NodeSubType = sr.GetNodeSubTypeId(nodeId, transaction),
						Infos = sr.GetInformationList(nodeId, transaction),
						LangDepInfos = sr.GetLanguageDependentInformationList(nodeId, langID, transaction)
					};
				}
				// A null return means no design category node carries this design index for the
				// given category type.
				return null;
			}
		}

		/// <summary>
		/// Retrieves the Search Criteria desgin categories
		/// </summary>
		/// <param name="langID">Language ID</param>
		/// <param name="searchCriteriaID">ID of the search criteria</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		/// <returns>List of Search Criteria Design Category</returns>
		public List<DesignCategory> GetSearchCriteriaList(int langID, int searchCriteriaID, bool transaction)
		{
			List<DesignCategory> dcList = new List<DesignCategory>();
			OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
				new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
			{
				new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.DesignCategory),
				new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, searchCriteriaID)
			};
			// Every node of this sub type is returned, linked or not. Each one goes through the
			// cached GetDesignCategory, so one call can cost three lookups per node when the cache
			// is off.
			using (DataTable table = ExecuteDBQuery("SELECT Node.ID FROM Node\n            WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]", parameters, transaction))
			{
				for (int count = table.Rows.Count, i = 0; i < count; i++)
				{
					int designCatID = System.Convert.ToInt32(table.Rows[i]["ID"]);
					DesignCategory dc = GetDesignCategory(designCatID, langID, transaction);
					dcList.Add(dc);
				}
				return dcList;
			}
		}

		/// <summary>
		/// Retrieves the DC list for a given search criterion
		/// </summary>
		/// <param name="langID">Language ID</param>
		/// <param name="designCriterionID">Database ID of the criterion</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		/// <returns>List of design category names</returns>
		public List<LanguageDependentInformation> GetDCList(int langID, int designCriterionID, bool transaction)
		{
			List<LanguageDependentInformation> dcList = new List<LanguageDependentInformation>();
			OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
				new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
			{
				new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.DesignCategory),
				new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, designCriterionID),
				new OleDatabaseCommandParameter("InformationTypeID", OleDbType.Integer, (int)InfoTypes.DesignIndex),
				new OleDatabaseCommandParameter("LDITypeID", OleDbType.Integer, (int)LanguageDependentInfoTypes.Name),
				new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID)
			};
			// Because all joins are inner, a node lacking a design index or a name in this
			// language is left out. A node with several matching rows appears once per row.
			using (DataTable table = ExecuteDBQuery("SELECT Node.ID AS NodeID, Information.ID AS InformationID, Information.Content AS RalnerenID, LanguageDependentInfo.ID AS LangDepInfoID, LanguageDependentInfo.Content AS DCName\n            FROM (((Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) INNER JOIN Information ON InformationLink.ChildID = Information.ID) INNER JOIN LanguageDependentInfoLink ON Node.ID = LanguageDependentInfoLink.ParentID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID\n            WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND Information.InformationTypeID=[InformationTypeID:] AND Information.DialDefined=1 AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDITypeID:] AND LanguageDependentInfo.LanguageID=[LangID:]", parameters, transaction))
			{
				for (int count = table.Rows.Count, i = 0; i < count; i++)
				{
					// The ID is the language dependent info ID, not the node ID. The node ID
					// travels in the Tag instead.
					int itemId = System.Convert.ToInt32(table.Rows[i]["LangDepInfoID"]);
					// The direct cast throws if the name column is DBNull.
					string displayContent = (string)table.Rows[i]["DCName"];
					// add node id and criterion id to the tag to avoid regression in mounting place comparison
					int nodeId = System.Convert.ToInt32(table.Rows[i]["NodeID"]);
					// Tag layout is [node ID, criterion ID]. Code that reads the tag depends on
					// this order.
					int[] tag = [nodeId, designCriterionID];
					LanguageDependentInformation item = new LanguageDependentInformation
					{
						ID = itemId,
						Content = displayContent,
						LangID = langID,
						InformationTypeID = (int)InfoTypes.DesignIndex,
						DialDefined = 1,
						Tag = tag
					};
					dcList.Add(item);
				}
				return dcList;
			}
		}

		/// <summary>
		/// Retrieves the list of distinct mounting places
		/// </summary>
		/// <param name="langID">Language ID</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		/// <returns>List of mounting places</returns>
		public List<Item> GetMountingPlaceList(int langID, bool transaction)
		{
			List<Item> dcList = new List<Item>();
			OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
				new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
			{
				new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.DesignCategory),
				new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, 19), // 19 ^= Einbauort
				new OleDatabaseCommandParameter("InformationTypeID", OleDbType.Integer, (int)InfoTypes.DesignIndex),
				new OleDatabaseCommandParameter("LDITypeID", OleDbType.Integer, (int)LanguageDependentInfoTypes.Name),
				new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID)
			};
			// This is the same query as GetDCList with the sub type fixed, so the same row rules
			// apply.
			using (DataTable table = ExecuteDBQuery("SELECT Node.ID AS NodeID, Information.ID AS InformationID, Information.Content AS RalnerenID, LanguageDependentInfo.ID AS LangDepInfoID, LanguageDependentInfo.Content AS DCName\n            FROM (((Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) INNER JOIN Information ON InformationLink.ChildID = Information.ID) INNER JOIN LanguageDependentInfoLink ON Node.ID = LanguageDependentInfoLink.ParentID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID\n            WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND Information.InformationTypeID=[InformationTypeID:] AND Information.DialDefined=1 AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDITypeID:] AND LanguageDependentInfo.LanguageID=[LangID:]", parameters, transaction))
			{
				for (int count = table.Rows.Count, i = 0; i < count; i++)
				{
					int itemId = System.Convert.ToInt32(table.Rows[i]["LangDepInfoID"]);
					string displayContent = (string)table.Rows[i]["DCName"];
					// The item carries the language dependent info ID and the name, not the node
					// ID.
					Item item = new Item(itemId, displayContent);
					dcList.Add(item);
				}
				return dcList;
			}
		}

		/// <summary>
		/// Retrieves the Lamp type of a given lamp
		/// </summary>
		/// <param name="nodeID">Database ID of the lamp or lamp position</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		/// <returns>ID of the lamp type (-1 if none was found)</returns>
		public int GetLampTypeID(int nodeID, bool transaction)
		{
			RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

			if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
			{
				StructureRepository sr = Locator.Resolve<StructureRepository>();
				// The first sub-node is taken as the lamp type, the same as the first row in the
				// query path. Both paths use -1 for "none".
				List<Node> subNodes = sr.GetSubNodes(nodeID, (int)StructureEnums.NodeTypes.DesignCategory, (int)StructureEnums.DesignCategoryTypes.LampType, transaction);
				if (subNodes.Count == 0)
				{
					return -1;
				}
				return subNodes[0].Id;
			}

			OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
				new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
			{
				new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID),
				new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.DesignCategory),
				new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, (int)DesignCategoryTypes.LampType)
			};

			using DataTable table = ExecuteDBQuery("SELECT DCNode.ID\n            FROM (Node AS LampNode INNER JOIN NodeLink ON LampNode.ID = NodeLink.ParentID) INNER JOIN Node AS DCNode ON NodeLink.ChildID = DCNode.ID\n            WHERE LampNode.ID=[NodeID:] AND DCNode.NodeTypeID=[NodeTypeID:] AND DCNode.NodeSubTypeID=[NodeSubTypeID:]", parameters, transaction);
			// -1 stays the result when no linked lamp type node is found, so callers must check
			// for it before using the value as an ID.
			int lampTypeID = -1;
			// das laenger-heisser-dafuer-billiger Prinzip: Geschaetzte Kosten sind hoeher als der Mehrwert,
			// da bekannt ist, dass maximal eine Lampen-Art-Zuordnung vorhanden ist, wird auf die Iteration
			// mit Abbruch verzichtet und direkt die erste Zeile angesprochen.
			//
			// Zwischenzeile mit Bedenken wieder eingefuegt, da ein Datenbankfehler u.U. das Programm
			// in den Absturz rasseln liesse...
			if (table.Rows.Count > 0)
			{
				lampTypeID = System.Convert.ToInt32(table.Rows[0]["ID"]);
			}
			return lampTypeID;
		}

		#endregion
		#region set configuration

		/// <summary>
		/// Find design category with given native style name
		/// </summary>
		/// <param name="criterionName">Native style name of the criterion</param>
		/// <param name="criterionValue">LDI content of the criterion</param>
		/// <param name="langId">Language ID</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		/// <param name="category">Design category of the criterion</param>
		/// <returns>true if category was found, false otherwise</returns>
		public bool GetSearchCriterion(string criterionName, string criterionValue, int langId, bool transaction, out DesignCategory? category)
		{
			// Parsing ignores case, so "mountingplace" and "MountingPlace" give the same member. A
			// name that is not a NodeSubTypes member makes Enum.Parse throw, and a null name
			// throws before any database access.
			NodeSubTypes typeEnum = (NodeSubTypes)Enum.Parse(typeof(NodeSubTypes), criterionName, true);
			// The whole list is loaded and filtered in memory, so the cost grows with every design
			// category linked below this node.
			List<DesignCategory> allCategories = GetDesignCategoryList(2, langId, transaction);

			// The out value is set before the loop so the false path returns a null category.
			category = null;

			foreach (DesignCategory dc in allCategories)
			{
				if (dc.NodeSubType == (int)typeEnum)
				{
					foreach (LanguageDependentInformation ldi in dc.LangDepInfos)
					{
						// The match ignores case using invariant culture, so the result does not
						// depend on the UI culture. Only database-defined design index entries
						// count.
						if (ldi.InformationTypeID == (int)InfoTypes.DesignIndex && ldi.DialDefined == 1 && string.Equals(ldi.Content, criterionValue, StringComparison.InvariantCultureIgnoreCase))
						{
							// The first matching category in list order wins. Later matches are
							// never looked at.
							category = dc;
							category.LinkOnly = true;
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Deletes all DC links
		/// </summary>
		/// <param name="parentID">Database ID of the parent node</param>
		/// <param name="transaction">Indicates whether the connection is within a transaction</param>
		public void DeleteAllDesignCategorieLinks(int parentID, bool transaction)
		{
			StructureRepository sr = Locator.Resolve<StructureRepository>();
			// Only links from parentID to design category child nodes are targeted. Links to other
			// node types are left as they are.
			sr.DeleteNodeLinkByChildNodeType(parentID, (int)NodeTypes.DesignCategory, transaction);
		}

		#endregion
	}
}
