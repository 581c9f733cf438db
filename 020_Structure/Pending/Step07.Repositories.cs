// Pending until step 7 (the ten repositories DBA registers): these members of them are named by
// DBA but run in no job of step 6, so each one says so when called. Step 7 writes the
// repositories in src/Repositories and deletes this file. (PhotometryRepository is written for
// real already: saving a light-emitting object needs it.)
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Structure.Repositories
{
    internal class AccessoryRepository : DataRepository
    {
        public AccessoryRepository(DBI dbi) : base(dbi) { }

        public string ComputeAccessoryCombinationHash(IEnumerable<int> accessoryNodeIds, bool accessoryOrderMatters) => throw Step7();

        public void DeleteAccessory(int nodeId, bool transaction) => throw Step7();

        public void DeleteAccessoryCombination(int combiId, bool transaction) => throw Step7();

        public void DeleteLampAccessoryCombination(int articleNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction) => throw Step7();

        public void DeleteLuminaireAccessoryCombination(int articleNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction) => throw Step7();

        public void DeleteModification(int nodeId, bool transaction) => throw Step7();

        public List<int> GetAccessoriesFromCombination(int combiId, bool transaction) => throw Step7();

        public Accessory GetAccessory(int nodeId, bool transaction) => throw Step7();

        public int GetAccessoryCombination(string hash, bool transaction) => throw Step7();

        public List<int> GetAccessoryCombinationsFromSelectedLamp(List<int> lampNodeIds, bool transaction) => throw Step7();

        public List<int> GetAccessoryCombinationsFromSelectedLamp(int lampNodeId, bool transaction) => throw Step7();

        public List<int> GetAccessoryCombinationsFromSelectedLuminaire(List<int> articleNodeIds, bool transaction) => throw Step7();

        public List<int> GetAccessoryCombinationsFromSelectedLuminaire(int articleNodeId, bool transaction) => throw Step7();

        public DataTable GetAccessoryList(int langID, bool transaction) => throw Step7();

        public List<int> GetArticlesToAccessory(int accessoryNodeId, bool transaction) => throw Step7();

        public DataTable GetDeletedAccessoriesList(int langID, bool transaction) => throw Step7();

        public List<int> GetLampAccessoriesByType(StructureEnums.AccessoryType accessoryType, bool transaction) => throw Step7();

        public int GetLampAccessoryCombinationUseCount(int combiId, bool transaction) => throw Step7();

        public DataTable GetLampAccessoryList(int langID, bool transaction) => throw Step7();

        public DataTable GetLampWithAccessoryTableWithoutStatus() => throw Step7();

        public List<int> GetLuminaireAccessoriesByType(StructureEnums.AccessoryType accessoryType, bool transaction) => throw Step7();

        public int GetLuminaireAccessoryCombinationUseCount(int combiId, bool transaction) => throw Step7();

        public DataTable GetLuminaireWithAccessoryTableWithoutStatusOrderBy(StructureEnums.ArticleStatus articleStatus, string orderByField, bool transaction) => throw Step7();

        public Modification GetModification(int nodeId, bool transaction) => throw Step7();

        public ModificationCombi GetModificationCombi(int nodeId, bool transaction) => throw Step7();

        public int GetModificationNodeIdForLamp(int articleNodeId, int combiId, bool transaction) => throw Step7();

        public int GetModificationNodeIdForLuminaire(int articleNodeId, int combiId, bool transaction) => throw Step7();

        public int GetUsedCountOfAccessory(int accessoryNodeId, bool transaction) => throw Step7();

        public bool HasLampAccessoryCombination(int articleNodeId, int combiId, bool transaction) => throw Step7();

        public bool HasLuminaireAccessoryCombination(int articleNodeId, int combiId, bool transaction) => throw Step7();

        public int SaveAccessory(Accessory accessory, bool transaction) => throw Step7();

        public int SaveAccessoryCombination(List<int> accessoryIds, bool accessoryOrderMatters, bool transaction) => throw Step7();

        public bool SaveLampAccessoryCombiModification(int articleNodeId, int combiId, bool transaction) => throw Step7();

        public bool SaveLampAccessoryCombiModification(int articleNodeId, int combiId, int modificationId, bool transaction) => throw Step7();

        public bool SaveLuminaireAccessoryCombiModification(int articleNodeId, int combiId, bool transaction) => throw Step7();

        public bool SaveLuminaireAccessoryCombiModification(int articleNodeId, int combiId, int modificationId, bool transaction) => throw Step7();

        public int SaveModification(Modification mod, bool transaction) => throw Step7();

        public int SaveModificationCombi(ModificationCombi modCombi, bool transaction) => throw Step7();

        public bool UpdateLampModificationLink(int articleNodeId, int combiId, int modificationId, bool transaction) => throw Step7();

        public bool UpdateLuminaireModificationLink(int articleNodeId, int combiId, int modificationId, bool transaction) => throw Step7();

        private static NotSupportedException Step7() => new NotSupportedException("AccessoryRepository comes in step 7.");
    }

    internal class CountryRepository : DataRepository
    {
        public CountryRepository(DBI dbi) : base(dbi) { }

        public void Delete(Country country, bool transaction) => throw Step7();

        public IEnumerable<Country> GetAll(bool transaction) => throw Step7();

        public Country GetById(int nodeId, bool transaction) => throw Step7();

        public void Upsert(Country country, bool transaction) => throw Step7();

        private static NotSupportedException Step7() => new NotSupportedException("CountryRepository comes in step 7.");
    }

    internal class DatabaseLabelRepository : DataRepository
    {
        public DatabaseLabelRepository(DBI dbi) : base(dbi) { }

        public void Delete(bool transaction) => throw Step7();

        public IEnumerable<DatabaseLabel> GetAll(bool transaction) => throw Step7();

        public void Upsert(DatabaseLabel databaseLabel, bool transaction) => throw Step7();

        private static NotSupportedException Step7() => new NotSupportedException("DatabaseLabelRepository comes in step 7.");
    }

    internal class DatabaseRepository : DataRepository
    {
        public DatabaseRepository(DBI dbi) : base(dbi) { }

        public void ChangeUserPassword(string userName, string password) => throw Step7();

        public CheckInfo CheckDBStructure(BackgroundWorker worker, DoWorkEventArgs e) => throw Step7();

        public int ClearAllTablesInOldDB(bool transaction) => throw Step7();

        public void CreateUser(string userName, string password) => throw Step7();

        public bool DeleteUser(string userName) => throw Step7();

        // The status markers are read and written by step 8's structure update already, so these
        // two are written here (a Property/Value row each) until step 7's DatabaseRepository
        // takes their place.
        public string GetDatabaseStatus(string property, bool transaction)
        {
            var p = new Dial.Data.OleDatabases.OleDatabaseCommandParameterCollection<Dial.Data.OleDatabases.OleDatabaseCommandParameter> { new Dial.Data.OleDatabases.OleDatabaseCommandParameter("Property", System.Data.OleDb.OleDbType.VarWChar, property) };
            using var dt = ExecuteDBQuery("SELECT [Value] FROM [_DatabaseStatus] WHERE [Property] = [Property:]", p, transaction);
            return dt.Rows.Count > 0 ? Convert.ToString(dt.Rows[0]["Value"]) : string.Empty;
        }

        public DataTable GetUserTable() => throw Step7();

        public void SetDataBaseStatus(string property, string value, bool transaction)
        {
            var p = new Dial.Data.OleDatabases.OleDatabaseCommandParameterCollection<Dial.Data.OleDatabases.OleDatabaseCommandParameter> { new Dial.Data.OleDatabases.OleDatabaseCommandParameter("Property", System.Data.OleDb.OleDbType.VarWChar, property), new Dial.Data.OleDatabases.OleDatabaseCommandParameter("Value", System.Data.OleDb.OleDbType.VarWChar, value) };
            ExecuteDBNonQuery("DELETE FROM [_DatabaseStatus] WHERE [Property] = [Property:]", p, transaction);
            ExecuteDBNonQuery("INSERT INTO [_DatabaseStatus] ([Property], [Value]) VALUES ([Property:], [Value:])", p, transaction);
        }

        private static NotSupportedException Step7() => new NotSupportedException("DatabaseRepository comes in step 7.");
    }

    internal class FilterRepository : DataRepository
    {
        public FilterRepository(DBI dbi) : base(dbi) { }

        public void DeleteFilter(int filterId, bool transaction) => throw Step7();

        public DataTable GetDeletedFilterList(int langID, bool transaction) => throw Step7();

        public Filter GetFilter(int filterNodeID, bool transaction) => throw Step7();

        public DataTable GetFilterList(int langID, bool transaction) => throw Step7();

        public int SaveFilter(Filter filter, bool transaction) => throw Step7();

        private static NotSupportedException Step7() => new NotSupportedException("FilterRepository comes in step 7.");
    }

    internal class HierarchyRepository : DataRepository
    {
        public HierarchyRepository(DBI dbi) : base(dbi) { }

        public void DeleteHierarchy(int hierarchyNodeID, bool transaction) => throw Step7();

        public void DeleteHierarchyItemsByID(List<int> hierarchyItemIDs, bool transaction) => throw Step7();

        public List<int> GetGroupsUsedInHierarchies(bool transaction) => throw Step7();

        public Hierarchy GetHierarchy(int hierarchyNodeID, bool transaction) => throw Step7();

        public Hierarchy GetHierarchyByLangID(int langID, StructureEnums.NodeSubTypes hierarchyType, bool transaction) => throw Step7();

        public List<int> GetHierarchyChildIds(int parentId, bool transaction) => throw Step7();

        public List<int> GetUnassignedHierarchyItems(bool transaction) => throw Step7();

        public List<int> GetUnassignedTopHierarchyItems(bool transaction) => throw Step7();

        public int SaveHierarchy(Hierarchy hierarchy, StructureEnums.NodeSubTypes hierarchyType, bool transaction) => throw Step7();

        private static NotSupportedException Step7() => new NotSupportedException("HierarchyRepository comes in step 7.");
    }

    internal class ModuleRepository : DataRepository
    {
        public ModuleRepository(DBI dbi) : base(dbi) { }

        public void DeleteModule(int moduleId, bool transaction) => throw Step7();

        public DataTable GetAbsoluteModules(int langID, bool transaction) => throw Step7();

        public List<Channel> GetChannelList(int nodeID, int langID, bool transaction) => throw Step7();

        public DataTable GetDeletedModuleList(int langID, bool transaction) => throw Step7();

        public Module GetModule(int moduleId, int langId, bool transaction) => throw Step7();

        public DataTable GetModuleList(int langID, List<int> nodeIds, bool transaction) => throw Step7();

        public DataTable GetModuleList(int langID, bool transaction) => throw Step7();

        public DataTable GetRelativeModules(int langID, bool transaction) => throw Step7();

        public int SaveModule(Module module) => throw Step7();

        public List<int> SearchModuleNodes(int NodeID, bool transaction) => throw Step7();

        private static NotSupportedException Step7() => new NotSupportedException("ModuleRepository comes in step 7.");
    }

    internal class RegionRepository : DataRepository
    {
        public RegionRepository(DBI dbi) : base(dbi) { }

        public void Delete(Region region, bool transaction) => throw Step7();

        public IEnumerable<Region> GetAll(bool transaction) => throw Step7();

        public IEnumerable<Region> GetAllWithoutCountries(bool transaction) => throw Step7();

        public Region GetById(int nodeId, bool transaction) => throw Step7();

        public IEnumerable<Region> GetTemplates(bool transaction) => throw Step7();

        public void Upsert(Region region, bool transaction) => throw Step7();

        private static NotSupportedException Step7() => new NotSupportedException("RegionRepository comes in step 7.");
    }

    internal class AttributeRepository : DataRepository, IAttributeRepository
    {
        public AttributeRepository(DBI dbi) : base(dbi) { }
    }
}
