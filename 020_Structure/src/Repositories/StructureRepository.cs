/*
 * Creates and looks up parent/child link records in an OLE DB database and builds in-memory lookup
 * tables over them. The many CreateLink and CreateLinkIfNotExists overloads fill in defaults (sort
 * number 0, type name "0", transaction true) and pass them to one core insert method, which picks
 * the target link table from the parent and child table kinds. Read methods either query the
 * database directly or, when the catalogue and link caches are both enabled, share one cached copy
 * of the generic Link table and two dictionaries built from it, keyed by parent id and by child
 * id. The file also computes the next id as the column maximum plus one, and loads the node id to
 * type/subtype map.
 */
using Dial.Data.OleDatabases;
using StructureEnums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;


namespace Structure.Repositories;

/// <summary>
/// Repository for link records and related resources, backed by an OLE DB
/// database. Offers link creation and existence checks, id allocation
/// helpers, the node type-id map lookup, and a cached link table
/// accessor.
/// </summary>
internal partial class StructureRepository(DBI dbi) : DataRepository(dbi)
{
    /// <summary>
    /// Uses a transaction (true) and no type name; the core method fills in "0".
    /// </summary>
    public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo)
    {
        CreateLink(parentId, parentTable, childId, childTable, sortNo, true);
    }

    /// <summary>
    /// Same as the sortNo overload with the sort number fixed at 0.
    /// </summary>
    public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable)
    {
        CreateLink(parentId, parentTable, childId, childTable, 0, true);
    }

    /// <summary>
    /// Null or empty type names are turned into "0", the same default the other overloads pass.
    /// This keeps LanguageDependentInfoLink rows comparable in CheckLinkInDb.
    /// </summary>
    public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable, string typeName)
    {
        if (String.IsNullOrEmpty(typeName))
        {
            typeName = "0";
        }

        CreateLink(parentId, parentTable, childId, childTable, 0, typeName, true);
    }

    /// <summary>
    /// Links every parent in parentIDs, all taken as Node rows, to every child in childIDs. Two
    /// parents and three children give up to six inserts. Pairs that already exist are skipped, and
    /// both the check and the insert use the same transaction flag. An empty list on either side
    /// inserts nothing.
    /// </summary>
    public void CreateLinks(List<int> parentIDs, List<int> childIDs, TableNames childTableName, bool transaction)
    {
        foreach (int parentId in parentIDs)
        {
            foreach (int childId in childIDs)
            {
                if (!CheckLinkInDb(parentId, TableNames.Node, childId, childTableName, transaction))
                {
                    CreateLink(parentId, TableNames.Node, childId, childTableName, 0, transaction);
                }
            }
        }
    }

    /// <summary>
    /// Passes type name "0", which only the LanguageDependentInfoLink branch stores.
    /// </summary>
    public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo, bool transaction)
    {
        CreateLink(parentId, parentTable, childId, childTable, sortNo, "0", transaction);
    }

    /// <summary>
    /// Always runs inside a transaction.
    /// </summary>
    public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo, string typeName)
    {
        CreateLink(parentId, parentTable, childId, childTable, sortNo, typeName, true);
    }

    /// <summary>
    /// Chooses the table and column list from the parent and child table kinds, then runs one
    /// parameterised insert. A Node parent sends the row to InformationLink,
    /// LanguageDependentInfoLink, NodeLink, or the generic Link table. Only the generic Link table
    /// records which table the child lives in. Any other parent is only accepted with a
    /// LanguageDependentInfo child, which goes to PropertyTranslation.
    /// </summary>
    public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo, string typeName, bool transaction)
    {
        string sql;
        var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
        // The enum's integer value is what Link.ChildTableNameID holds. GetLinksByParentId and
        // GetLinksByChildId filter on that same number.
        int childTableId = (int) childTable;
        if (parentTable == TableNames.Node)
        {
            switch (childTable)
            {
                case TableNames.Information:
                    // The SQL placeholders such as [ParentID:] are paired with the parameters
                    // added below, matched by name.
                    sql = "INSERT INTO InformationLink (ParentID, ChildID, SortNo) VALUES ([ParentID:], [ChildID:], [SortNo:])";
                    parameters.Add(new OleDatabaseCommandParameter("ParentID", OleDbType.Integer, parentId));
                    parameters.Add(new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childId));
                    parameters.Add(new OleDatabaseCommandParameter("SortNo", OleDbType.Integer, sortNo));
                    break;
                case TableNames.LanguageDependentInfo:
                    sql = "INSERT INTO LanguageDependentInfoLink (ParentID, ChildID, SortNo, TypeName) VALUES ([ParentID:], [ChildID:], [SortNo:], [TypeName:])";
                    parameters.Add(new OleDatabaseCommandParameter("ParentID", OleDbType.Integer, parentId));
                    parameters.Add(new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childId));
                    parameters.Add(new OleDatabaseCommandParameter("SortNo", OleDbType.Integer, sortNo));
                    // Only this branch stores typeName; every other branch ignores the argument.
                    parameters.Add(new OleDatabaseCommandParameter("TypeName", OleDbType.Char, typeName));
                    break;
                case TableNames.Node:
                    sql = "INSERT INTO NodeLink (ParentID, ChildID, SortNo) VALUES ([ParentID:], [ChildID:], [SortNo:])";
                    parameters.Add(new OleDatabaseCommandParameter("ParentID", OleDbType.Integer, parentId));
                    parameters.Add(new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childId));
                    parameters.Add(new OleDatabaseCommandParameter("SortNo", OleDbType.Integer, sortNo));
                    break;
                default:
                    sql = "INSERT INTO Link (ParentID, ChildID, ChildTableNameID, SortNo) VALUES ([ParentID:], [ChildID:], [ChildTableID:], [SortNo:])";
                    parameters.Add(new OleDatabaseCommandParameter("ParentID", OleDbType.Integer, parentId));
                    parameters.Add(new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childId));
                    parameters.Add(new OleDatabaseCommandParameter("ChildTableID", OleDbType.Integer, childTableId));
                    parameters.Add(new OleDatabaseCommandParameter("SortNo", OleDbType.Integer, sortNo));
                    break;
            }
        }
        else if (childTable == TableNames.LanguageDependentInfo)
        {
            // The parent table kind is stored as its enum integer, so many tables can share
            // PropertyTranslation. The parameter named ChildID fills the LanguageDependentInfoID
            // column.
            sql = "INSERT INTO PropertyTranslation (ParentTableID, ParentID, LanguageDependentInfoID, SortNo) VALUES ([ParentTable:], [ParentID:], [ChildID:], [SortNo:])";
            parameters.Add(new OleDatabaseCommandParameter("ParentTable", OleDbType.Integer, (int) parentTable));
            parameters.Add(new OleDatabaseCommandParameter("ParentID", OleDbType.Integer, parentId));
            parameters.Add(new OleDatabaseCommandParameter("ChildID", OleDbType.Integer, childId));
            parameters.Add(new OleDatabaseCommandParameter("SortNo", OleDbType.Integer, sortNo));
        }
        else
        {
            // Reached for a parent other than Node whose child is not LanguageDependentInfo;
            // nothing is written.
            throw new Exception("Invalid parent table.");
        }

        // The insert must affect exactly one row; any other count is reported as a failure.
        if (ExecuteDBNonQuery(sql, parameters, transaction) != 1)
        {
            throw new Exception("Failed to create link.");
        }
    }

    /// <summary>
    /// Passes type name "0", the same default CreateLink uses, so the two stay consistent for
    /// LanguageDependentInfoLink rows.
    /// </summary>
    public bool CheckLinkInDb(int parentId, TableNames parentTable, int childId, TableNames childTable, bool transaction)
    {
        return CheckLinkInDb(parentId, parentTable, childId, childTable, "0", transaction);
    }

    /// <summary>
    /// Looks up the same table CreateLink would write for this parent/child pair. Only Node parents
    /// are supported; any other parent throws, including the PropertyTranslation case CreateLink
    /// allows. The type name takes part only in the LanguageDependentInfoLink query. The generic
    /// Link query also matches on the child table id, so equal ids in different child tables are
    /// told apart.
    /// </summary>
    public bool CheckLinkInDb(int parentId, TableNames parentTable, int childId, TableNames childTable, string typeName, bool transaction)
    {
        string sql;
        if (parentTable != TableNames.Node)
        {
            throw new Exception("Invalid parent table.");
        }

        // Normalised the same way as in CreateLink, so an empty name matches rows stored with "0".
        if (String.IsNullOrEmpty(typeName))
        {
            typeName = "0";
        }

        int childTableId = (int) childTable;
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters;
        switch (childTable)
        {
            case TableNames.Information:
                sql = "SELECT ParentID FROM InformationLink WHERE ParentID=[ParentID:] AND ChildID=[ChildID:]";
                parameters = [new("ParentID", OleDbType.Integer, parentId), new("ChildID", OleDbType.Integer, childId)];
                break;
            case TableNames.LanguageDependentInfo:
                sql = "SELECT ParentID FROM  LanguageDependentInfoLink WHERE ParentID=[ParentID:] AND ChildID=[ChildID:] AND TypeName=[typeName:]";
                parameters = [new("ParentID", OleDbType.Integer, parentId), new("ChildID", OleDbType.Integer, childId), new("TypeName", OleDbType.Char, typeName)];
                break;
            case TableNames.Node:
                sql = "SELECT ParentID FROM  NodeLink WHERE ParentID=[ParentID:] AND ChildID=[ChildID:]";
                parameters = [new("ParentID", OleDbType.Integer, parentId), new("ChildID", OleDbType.Integer, childId)];
                break;
            default:
                sql = "SELECT ParentID FROM Link WHERE ChildTableNameID=[ChildTableNameID:] AND ParentID=[ParentID:] AND ChildID=[ChildID:]";
                parameters = [new("ChildTableNameID", OleDbType.Integer, childTableId), new("ParentID", OleDbType.Integer, parentId), new("ChildID", OleDbType.Integer, childId)];
                break;
        }

        using var table = ExecuteDBQuery(sql, parameters, transaction);
        // The link counts as present only when exactly one row matches. No rows, or two or more
        // duplicate rows, give false.
        return table.Rows.Count == 1;
    }

    /// <summary>
    /// Returns every usable row of the generic Link table. The cached list is read only when both
    /// the catalogue cache and the link cache are enabled. It is stored whenever the catalogue
    /// cache is enabled. Callers on the cached path all get the same list instance, so changing it
    /// changes the cache.
    /// </summary>
    internal List<LinkDto> GetLinksUsingCache(bool transaction)
    {
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();

        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLinkCache)
        {
            // This key holds the flat list. The by-parent and by-child dictionaries use their own
            // keys.
            const string key = "linktable";
            if (repositoryStorage.ObjectCache.TryGetItem(key, out var cachedObj))
            {
                var cached = (List<LinkDto>) cachedObj;
                // Slot 0 of ObjectCacheStats is incremented each time a cached object is returned.
                // Slot 1 is incremented each time one is stored.
                repositoryStorage.ObjectCacheStats[0]++;
                return cached;
            }
        }

        // With no usable cache, the whole table is read in one query.
        using var table = ExecuteDBQuery("SELECT * FROM Link", null, transaction);

        var links = new List<LinkDto>(table.Rows.Count);
        foreach (DataRow row in table.Rows)
        {
            // Rows with a null in any of the four columns used are dropped, so the list can be
            // shorter than the table.
            if (TryCreateLinkDto(row, out var link))
            {
                links.Add(link);
            }
        }

        // Store full table in cache if specified
        if (repositoryStorage.UseCatalogueCache)
        {
            // Stored without checking UseLinkCache. Later reads still need both flags on.
            repositoryStorage.ObjectCache.Add("linktable", links);
            repositoryStorage.ObjectCacheStats[1]++;
        }

        return links;
    }

    /// <summary>
    /// Builds a LinkDto only when ParentID, ChildTableNameID, ChildID and SortNo are all non-null.
    /// The checks stop at the first null, leaving link null and returning false. Convert.ToInt32
    /// accepts whatever numeric type the provider returns for each column.
    /// </summary>
    private static bool TryCreateLinkDto(DataRow row, out LinkDto? link)
    {
        link = null;

        object parentIdObj = row["ParentID"];
        if (parentIdObj == DBNull.Value)
        {
            return false;
        }

        object childTableNameIdObj = row["ChildTableNameID"];
        if (childTableNameIdObj == DBNull.Value)
        {
            return false;
        }

        object childIdObj = row["ChildID"];
        if (childIdObj == DBNull.Value)
        {
            return false;
        }

        object sortNoObj = row["SortNo"];
        if (sortNoObj == DBNull.Value)
        {
            return false;
        }

        link = new LinkDto
        {
            ParentId = Convert.ToInt32(parentIdObj),
            ChildTableNameId = Convert.ToInt32(childTableNameIdObj),
            ChildId = Convert.ToInt32(childIdObj),
            SortNo = Convert.ToInt32(sortNoObj)
        };

        return true;
    }

    /// <summary>
    /// Returns the ids of children of parentId that live in the table numbered childTableName. With
    /// caching on, it reads the by-parent dictionary. Example: parent 5 linked to child 7 in table
    /// 3 and child 9 in table 4 returns [7] for childTableName 3. A parent with no links returns an
    /// empty list. Otherwise a filtered query runs against the database.
    /// </summary>
    internal List<int> GetLinksByParentId(int parentId, int childTableName, bool transaction)
    {
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();
        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLinkCache)
        {
            if (!GetLinksByParentIdUsingCache(transaction).TryGetValue(parentId, out var links))
            {
                return [];
            }

            return links.Where(x => x.ChildTableNameId == childTableName).Select(x => x.ChildId).ToList();
        }

        // The names here must match the [NodeID:] and [TableNameID:] placeholders in the query
        // below.
        var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                                                                                           {
                                                                                                               new("NodeID", OleDbType.Integer, parentId),
                                                                                                               new("TableNameID", OleDbType.Integer, childTableName)
                                                                                                           };

        using var table = ExecuteDBQuery("SELECT Link.ChildID FROM Link WHERE Link.ParentID=[NodeID:] AND Link.ChildTableNameID=[TableNameID:]", parameters, transaction);
        return table.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["ChildID"])).ToList();
    }

    /// <summary>
    /// Returns all generic links of parentId, whatever the child table. On the cached path this is
    /// the list held inside the cached dictionary, not a copy.
    /// </summary>
    internal List<LinkDto> GetLinksByParentId(int parentId, bool transaction)
    {
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();
        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLinkCache)
        {
            if (!GetLinksByParentIdUsingCache(transaction).TryGetValue(parentId, out var cachedLinks))
            {
                return [];
            }

            return cachedLinks;
        }

        // Without the cache, only the rows for this parent are fetched. Rows with nulls are
        // dropped as in GetLinksUsingCache.
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = [new("NodeID", OleDbType.Integer, parentId)];

        using var table = ExecuteDBQuery("SELECT * FROM Link WHERE Link.ParentID=[NodeID:]", parameters, transaction);
        var links = new List<LinkDto>(table.Rows.Count);
        foreach (DataRow row in table.Rows)
        {
            if (TryCreateLinkDto(row, out var link))
            {
                links.Add(link);
            }
        }

        return links;
    }

    /// <summary>
    /// Groups the flat link list by ParentId, keeping the list's order inside each group. Links
    /// (5→7), (5→9), (6→7) give {5: [5→7, 5→9], 6: [6→7]}. The dictionary is cached under its own
    /// key, so later calls skip regrouping. Its lists share LinkDto objects with the flat cached
    /// list.
    /// </summary>
    internal Dictionary<int, List<LinkDto>> GetLinksByParentIdUsingCache(bool transaction)
    {
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();

        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLinkCache)
        {
            const string key = "linktable_by_parent";
            if (repositoryStorage.ObjectCache.TryGetItem(key, out var cachedObj))
            {
                var cached = (Dictionary<int, List<LinkDto>>) cachedObj;
                repositoryStorage.ObjectCacheStats[0]++;
                return cached;
            }
        }

        // Goes through GetLinksUsingCache, so building this index can itself reuse or fill the
        // flat list cache.
        List<LinkDto> links = GetLinksUsingCache(transaction);

        var dict = new Dictionary<int, List<LinkDto>>();
        foreach (var link in links)
        {
            if (!dict.TryGetValue(link.ParentId, out var list))
            {
                // A parent's list is created the first time that parent is seen. Later links are
                // appended to it.
                dict[link.ParentId] = list = [];
            }

            list.Add(link);
        }

        // Store in cache if specified
        if (repositoryStorage.UseCatalogueCache)
        {
            // Cached whenever the catalogue cache is on, as with the flat list.
            repositoryStorage.ObjectCache.Add("linktable_by_parent", dict);
            repositoryStorage.ObjectCacheStats[1]++;
        }

        return dict;
    }

    /// <summary>
    /// The reverse of the by-parent lookup. It finds links whose child is childId in the table
    /// numbered childTableName and returns their parent ids. With links (5→7) and (6→7), both in
    /// table 3, childId 7 and table 3 gives [5, 6]. Unknown children give an empty list.
    /// </summary>
    internal List<int> GetLinksByChildId(int childId, int childTableName, bool transaction)
    {
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();
        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLinkCache)
        {
            if (!GetLinksByChildUsingCache(transaction).TryGetValue(childId, out var links))
            {
                return [];
            }

            return links.Where(x => x.ChildTableNameId == childTableName).Select(x => x.ParentId).ToList();
        }

        // NodeID carries the child id here. The placeholder names are reused from the by-parent
        // query.
        var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                                                                                           {
                                                                                                               new("NodeID", OleDbType.Integer, childId),
                                                                                                               new("TableNameID", OleDbType.Integer, childTableName)
                                                                                                           };

        using var table = ExecuteDBQuery("SELECT Link.ParentID FROM Link WHERE Link.ChildID=[NodeID:] AND Link.ChildTableNameID=[TableNameID:]", parameters, transaction);
        return table.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["ParentID"])).ToList();
    }

    /// <summary>
    /// Returns every generic link pointing at childId. On the cached path this is the shared list
    /// from the by-child dictionary.
    /// </summary>
    internal List<LinkDto> GetLinksByChildId(int childId, bool transaction)
    {
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();
        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLinkCache)
        {
            if (!GetLinksByChildUsingCache(transaction).TryGetValue(childId, out var cachedLinks))
            {
                return [];
            }

            return cachedLinks;
        }

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = [new("NodeID", OleDbType.Integer, childId)];
        using var table = ExecuteDBQuery("SELECT * FROM Link WHERE Link.ChildID=[NodeID:]", parameters, transaction);
        var links = new List<LinkDto>(table.Rows.Count);
        foreach (DataRow row in table.Rows)
        {
            if (TryCreateLinkDto(row, out var link))
            {
                links.Add(link);
            }
        }

        return links;
    }

    /// <summary>
    /// Groups the flat link list by ChildId, in the same way GetLinksByParentIdUsingCache groups by
    /// ParentId. Equal child ids from different child tables fall into the same group. Callers that
    /// need one table filter on ChildTableNameId.
    /// </summary>
    internal Dictionary<int, List<LinkDto>> GetLinksByChildUsingCache(bool transaction)
    {
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();

        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLinkCache)
        {
            const string key = "linktable_by_child";
            if (repositoryStorage.ObjectCache.TryGetItem(key, out var cachedObj))
            {
                var cached = (Dictionary<int, List<LinkDto>>) cachedObj;
                repositoryStorage.ObjectCacheStats[0]++;
                return cached;
            }
        }

        List<LinkDto> links = GetLinksUsingCache(transaction);

        var dict = new Dictionary<int, List<LinkDto>>();
        foreach (var link in links)
        {
            if (!dict.TryGetValue(link.ChildId, out var list))
            {
                // A new list is made the first time each child id appears.
                dict[link.ChildId] = list = [];
            }

            list.Add(link);
        }

        // Store in cache if specified
        if (repositoryStorage.UseCatalogueCache)
        {
            // Stored under its own key, apart from the flat list and the by-parent index.
            repositoryStorage.ObjectCache.Add("linktable_by_child", dict);
            repositoryStorage.ObjectCacheStats[1]++;
        }

        return dict;
    }

    /// <summary>
    /// Checks, then inserts only when no single matching row exists. Since CheckLinkInDb throws for
    /// parents other than Node, these overloads never reach the PropertyTranslation insert. Both
    /// steps use the same transaction flag.
    /// </summary>
    public void CreateLinkIfNotExists(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo, string typeName, bool transaction)
    {
        if (!CheckLinkInDb(parentId, parentTable, childId, childTable, typeName, transaction))
        {
            CreateLink(parentId, parentTable, childId, childTable, sortNo, typeName, transaction);
        }
    }

    /// <summary>
    /// Goes through the (sortNo, transaction) overload with sort number 0, inside a transaction.
    /// </summary>
    public void CreateLinkIfNotExists(int parentId, TableNames parentTable, int childId, TableNames childTable)
    {
        CreateLinkIfNotExists(parentId, parentTable, childId, childTable, 0, true);
    }

    /// <summary>
    /// Sort number 0, inside a transaction; an empty type name becomes "0" in both the check and
    /// the insert.
    /// </summary>
    public void CreateLinkIfNotExists(int parentId, TableNames parentTable, int childId, TableNames childTable, string typeName)
    {
        CreateLinkIfNotExists(parentId, parentTable, childId, childTable, 0, typeName, true);
    }

    /// <summary>
    /// Type name "0", matching the default used when creating.
    /// </summary>
    public void CreateLinkIfNotExists(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo, bool transaction)
    {
        CreateLinkIfNotExists(parentId, parentTable, childId, childTable, sortNo, "0", transaction);
    }

    public void CreateLinkIfNotExists(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo)
    {
        CreateLinkIfNotExists(parentId, parentTable, childId, childTable, sortNo, true);
    }

    public void CreateLinkIfNotExists(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo, string typeName)
    {
        CreateLinkIfNotExists(parentId, parentTable, childId, childTable, sortNo, typeName, true);
    }

    public int GetNextFreeId(string table, bool transaction)
    {
        return GetNextFreeId(table, "ID", transaction);
    }

    /// <summary>
    /// Returns one more than the largest value in idField. If the column maximum is 41, the result
    /// is 42. An empty table or an all-null column gives a MAX of null, so the result is 1. The
    /// table and column names go straight into the SQL text rather than as parameters.
    /// </summary>
    public int GetNextFreeId(string table, string idField, bool transaction)
    {
        int nextId = 1;
        string sql = "SELECT MAX(" + idField + ") AS MaxID FROM " + table;

        using var dataTable = ExecuteDBQuery(sql, null, transaction);
        if (dataTable.Rows.Count > 0 && dataTable.Rows[0]["MaxID"] != DBNull.Value)
        {
            nextId = Convert.ToInt32(dataTable.Rows[0]["MaxID"]) + 1;
        }

        return nextId;
    }

    /// <summary>
    /// Like the idField overload but fixed to the ID column and limited to rows whose DialDefined
    /// equals the argument. Ids are counted separately for each DialDefined value, and a value with
    /// no rows starts at 1.
    /// </summary>
    public int GetNextFreeId(string table, int dialDefined, bool transaction)
    {
        int nextId = 1;
        string sql = "SELECT MAX(ID) AS MaxID FROM " + table + " WHERE DialDefined=[DialDefined:]";
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>? parameters = [new("DialDefined", OleDbType.Integer, dialDefined)];

        using var dataTable = ExecuteDBQuery(sql, parameters, transaction);
        if (dataTable.Rows.Count > 0 && dataTable.Rows[0]["MaxID"] != DBNull.Value)
        {
            nextId = Convert.ToInt32(dataTable.Rows[0]["MaxID"]) + 1;
        }

        return nextId;
    }

    /// <summary>
    /// Get NodeID to NodeTypeID lookup dictionary. Node type ID is cached in catalogue cache object, if it is used.
    /// </summary>
    internal Dictionary<int, (int nodeTypeId, int nodeSubTypeId)> GetNodeTypeIds(bool transaction)
    {
        // Reads the cache only when both the catalogue cache and the node cache flags are on.
        // UseLinkCache is not involved here.
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();
        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseNodeCache)
        {
            const string key = "nodetypeid";
            if (repositoryStorage.ObjectCache.TryGetItem(key, out var cachedObj))
            {
                var cached = (Dictionary<int, (int nodeTypeId, int nodeSubTypeId)>) cachedObj;
                repositoryStorage.ObjectCacheStats[0]++;
                return cached;
            }
        }

        var dict = new Dictionary<int, (int nodeTypeId, int nodeSubTypeId)>();

        // One query loads every node; rows are then filtered in memory.
        using var dataTable = ExecuteDBQuery("SELECT Node.ID, Node.NodeTypeID, Node.NodeSubTypeID FROM Node", null, transaction);
        for (int i = 0, count = dataTable.Rows.Count; i < count; i++)
        {
            object idObj = dataTable.Rows[i]["ID"];
            if (idObj == DBNull.Value)
            {
                // A row with a null id, type or subtype is left out of the map, so lookups for
                // that node id will not find it.
                continue;
            }

            object nodeTypeIdObj = dataTable.Rows[i]["NodeTypeID"];
            if (nodeTypeIdObj == DBNull.Value)
            {
                continue;
            }

            object nodeSubTypeIdObj = dataTable.Rows[i]["NodeSubTypeID"];
            if (nodeSubTypeIdObj == DBNull.Value)
            {
                continue;
            }

            int id = Convert.ToInt32(idObj);
            int nodeTypeId = Convert.ToInt32(nodeTypeIdObj);
            int nodeSubTypeId = Convert.ToInt32(nodeSubTypeIdObj);
            // Dictionary.Add throws if the query returns the same ID twice.
            dict.Add(id, (nodeTypeId, nodeSubTypeId));
        }

        // Store in cache if specified
        if (repositoryStorage.UseCatalogueCache)
        {
            // Stored whenever the catalogue cache is on. Later callers on the cached path share
            // this same dictionary instance.
            repositoryStorage.ObjectCache.Add("nodetypeid", dict);
            repositoryStorage.ObjectCacheStats[1]++;
        }

        return dict;
    }
}
