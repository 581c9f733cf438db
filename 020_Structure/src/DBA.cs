/*
 * Wraps one OLE DB database file behind a single facade whose public methods each resolve one
 * repository from a RepositoryLocator and pass their arguments straight on. The constructor does
 * the wiring in order: it builds the DBI connection wrapper, sizes the caches from
 * DbaCacheSettings.Default, fills one RepositoryStorage with those caches and flags, and registers
 * it with every repository, all built on the same DBI. It can then run a structure update, after
 * which the Lumsearch data access and the user property provider are created. The file content
 * cache is static, so every instance in the process shares it. The item cache, the article cache
 * and their hit/miss counters belong to each instance. Dispose releases the Lumsearch access
 * before the DBI.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Linq;
using Dial.Data.OleDatabases;
using Structure.LUMsearchManufFeatures.Container;
using Structure.LumSearchDataAccess;
using Structure.Repositories;

namespace Structure;

/// <summary>
/// Implements IDisposable because it owns the DBI built in its constructor. Only the static file
/// cache outlives an instance; everything else is per instance.
/// </summary>
public class DBA : IDisposable
{
    /// <summary>
    /// The members are distinct powers of two, so several outcomes can be combined with bitwise OR
    /// in one value. For example, NodeNotFound | NodeMarkedDeleted is 2 + 16 = 18, and HasFlag
    /// tests each bit separately.
    /// </summary>
    [Flags]
    public enum NodeResult
    {
        /// <summary>
        /// No member has the value 0, so default(NodeResult) names no outcome. A result that was
        /// never set cannot be mistaken for Success, which is 1.
        /// </summary>
        Success = 1,
        NodeNotFound = 2,
        NodeTypeMismatch = 4,
        NodeSubTypeMismatch = 8,
        NodeMarkedDeleted = 16,
        NodeIDNotUnique = 32,
        NodeTypeNull = 64,
        NodeSubTypeNull = 128,
        ArticleStatusMissing = 256,
        ArticleStatusNull = 512
    }

    /// <summary>
    /// Has no explicit values, so FIFO is 0, LRU 1, LFU 2 and Random 3. The constructor sets the
    /// item and article caches from the cache settings, and the ItemCacheStrategy and
    /// ArticleCacheStrategy properties can change them later.
    /// </summary>
    public enum CacheStrategy
    {
        FIFO,
        LRU,
        LFU,
        Random
    }

    /// <summary>
    /// Signature shared by OperationFailed and OperationDebug. The sender is always this DBA, even
    /// when the event starts in RepositoryStorage.
    /// </summary>
    public delegate void DBAEventHandler(object sender, DBAEventArgs e);

    /// <summary>
    /// Static, so one value holds for every DBA instance in the process.
    /// </summary>
    public static bool RunAbsoluteEquipmentFixer = false;
    /// <summary>
    /// Static like the flag above, shared across all instances; it defaults to true.
    /// </summary>
    public static bool CleanUpAfterAccessoryDeletion = true;

    // DEV - Only use this for testing purposes
    public static bool IsRunningOnAutoUpdater = false;

    /// <summary>
    /// Connection string formats whose {0} placeholder takes the data source. They can be passed as
    /// the constructor's connectionStringTemplate, which reaches both DBI and RepositoryStorage.
    /// </summary>
    public static class ConnectionStringTemplates
    {
        public static class X86
        {
            /// <summary>
            /// Format for the Jet 4.0 OLE DB provider, grouped under X86 because that provider
            /// exists only as a 32-bit component.
            /// </summary>
            public const string Jet = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0};";
        }

        public static class X64
        {
            /// <summary>
            /// Formats for the ACE OLE DB providers, versions 12.0 and 16.0. They differ only in
            /// the provider name.
            /// </summary>
            public const string Ace_12_0 = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};";
            public const string Ace_16_0 = "Provider=Microsoft.ACE.OLEDB.16.0;Data Source={0};";
        }
    }

    /// <summary>
    /// Set by the first Dispose(true) so that later Dispose calls return at once.
    /// </summary>
    bool _disposed = false;

    /// <summary>
    /// The path as given to the constructor. It is returned unchanged by PathToDatabaseFile and
    /// handed to RepositoryStorage.
    /// </summary>
    readonly string _dbPath;

    /// <summary>
    /// Version string exposed through MinRequiredDBStructure. It is a dotted four-part value.
    /// </summary>
    const string _minDBStructure = "3.0.1.0";

    /// <summary>
    /// The single connection wrapper behind every repository registered in the constructor.
    /// Connection state and transactions started through this class therefore apply to all of them.
    /// </summary>
    readonly DBI _dbi;
    /// <summary>
    /// Stays null unless the constructor is called with updateStructure true.
    /// ErrorsOnStructureUpdate relies on that null to return an empty sequence.
    /// </summary>
    DatabaseStructureUpdater _databaseStructureUpdater;

    /// <summary>
    /// Static, so the cache and its contents are shared by every DBA in the process. Each
    /// constructor resets its Limit from DbaCacheSettings.Default, overwriting any value set
    /// earlier through FileCacheLimit.
    /// </summary>
    private static ContentCache _fileContentCache = new ContentCache();

    // Store the complete file cache in a file; default filename: lumOnCache.dat
    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public static void SerializeFileCache(string fileName)
    {
        // Any exception from writing the cache is swallowed, so the caller gets no sign that the
        // file was not written.
        try
        {
            Helper.Serialize(_fileContentCache, fileName);
        }
        catch
        {
            // Do nothing
        }
    }

    // Retrieve the complete file cache from a file; default filename: lumOnCache.dat
    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public static void DeserializeFileCache(string fileName)
    {
        try
        {
            // Replaces the static field. Each constructor passes the value this field holds at
            // that moment to its RepositoryStorage, so load the cache before creating DBA
            // instances if they are meant to use it.
            _fileContentCache = (ContentCache)Helper.Deserialize(fileName);
        }
        catch
        {
            // On any failure, including a missing file or a result that is not a ContentCache, the
            // previous cache is dropped and an empty one is used. Its Limit is not set here, so it
            // keeps the ContentCache default until a constructor or FileCacheLimit sets it.
            _fileContentCache = new ContentCache();
        }
    }

    /// <summary>
    /// Chains to the full constructor with no structure update and a null template.
    /// </summary>
    public DBA(string dbPath) : this(dbPath, false) { }

    /// <summary>
    /// The order of steps matters. The DBI must exist before RepositoryStorage and the repositories
    /// that take it. The locator must be filled before the structure updater receives this
    /// instance. LumsearchDataAccess and UserPropertyProvider are get-only and are assigned last,
    /// so they are still null while UpdateDatabaseIfRequired runs.
    /// </summary>
    public DBA(string dbPath, bool updateStructure = false, string connectionStringTemplate = null)
    {
        _dbPath = dbPath;
        ConnectionStringTemplate = connectionStringTemplate;
        // A null template is passed on as null. What DBI then connects with is decided inside DBI.
        _dbi = new DBI(dbPath, connectionStringTemplate);

        // Read once per construction. Setting the static file cache limit here also changes the
        // limit seen by every other live DBA.
        DbaCacheSettings cacheSettings = DbaCacheSettings.Default;
        _fileContentCache.Limit = cacheSettings.FileCacheLimit;
        _objectCache.Limit = cacheSettings.ItemCacheLimit;
        _objectCache.CacheStrategy = cacheSettings.ItemCacheStrategy;
        _articleCache.Limit = cacheSettings.ArticleCacheLimit;
        _articleCache.CacheStrategy = cacheSettings.ArticleCacheStrategy;

        // Hands the shared and per-instance caches, the two hit/miss arrays and the current flag
        // values to one storage object. DeactivateFileCache is a bool, so its value at this moment
        // is copied, and later changes to the static property do not reach this storage.
        // UseArticleStatusCache is not set here, so it starts at RepositoryStorage's own default.
        RepositoryStorage repositoryStorage = new RepositoryStorage(_dbi)
        {
            TempIdTable = _tempIDTable,
            FileContentCache = _fileContentCache,
            DeactivateFileCache = DeactivateFileCache,
            ForSearchTableBuilderOnly = false,
            ObjectCache = _objectCache,
            ArticleCache = _articleCache,
            ArticleCacheStats = _articleCacheStats,
            ObjectCacheStats = _objectCacheStats,
            DbPath = _dbPath,
            ConnectionStringTemplate = ConnectionStringTemplate,
            UseAccessoryCache = cacheSettings.UseAccessoryCache,
            UseCatalogueCache = cacheSettings.UseCatalogueCache,
            UseFileContentCache = cacheSettings.UseFileContentCache,
            UseFileContentTableCache = cacheSettings.UseFileContentTableCache,
            UseFileContentTableCacheByFileNodeId = cacheSettings.UseFileContentTableCacheByFileNodeId,
            UseGeometryDataCache = cacheSettings.UseGeometryDataCache,
            UseInformationCache = cacheSettings.UseInformationCache,
            UseLdiCache = cacheSettings.UseLdiCache,
            UseLinkCache = cacheSettings.UseLinkCache,
            UseNodeCache = cacheSettings.UseNodeCache,
            UseNodeCacheForAllNodeTypes = cacheSettings.UseNodeCacheForAllNodeTypes,
            UseLsAttributeCache = cacheSettings.UseLsAttributeCache,
            UseLampDataObjCache = cacheSettings.UseLampDataObjCache,
            UseGeometryLeoHeightCache = cacheSettings.UseGeometryLeoHeightCache,
            UseGeometryModificationCache = cacheSettings.UseGeometryModificationCache,
            UsePhotoDataCache = cacheSettings.UsePhotoDataCache,
            UseSpectrumCache = cacheSettings.UseSpectrumCache,
            UseMountingTypeIdCache = cacheSettings.UseMountingTypeIdCache,
            UseMountingCache = cacheSettings.UseMountingCache
        };
        // Re-raises storage events through this class, so subscribers to DBA.OperationFailed and
        // OperationDebug receive this DBA as sender with the original event arguments.
        repositoryStorage.OperationFailed += (sender, args) => OnOperationFailed(args);
        repositoryStorage.OperationDebug += (sender, args) => OnOperationDebug(args);

        // The factory registered for RepositoryStorage returns the one instance captured above.
        // Each Use… property below therefore reads and writes the same storage object that was
        // given the caches.
        Locator = new RepositoryLocator();
        Locator.Register(() => repositoryStorage);

        // Each repository factory builds its repository over the same _dbi. None of them is given
        // the RepositoryStorage directly in this constructor.
        Locator.Register(() => new DatabaseRepository(_dbi));
        Locator.Register(() => new StructureRepository(_dbi));
        Locator.Register(() => new FileRepository(_dbi));
        Locator.Register(() => new SpectrumRepository(_dbi));
        Locator.Register(() => new FilterRepository(_dbi));
        Locator.Register(() => new DesignCategoryRepository(_dbi));
        Locator.Register(() => new TemplateRepository(_dbi));
        Locator.Register(() => new GroupRepository(_dbi));
        Locator.Register(() => new AccessoryRepository(_dbi));
        Locator.Register(() => new MountingRepository(_dbi));
        Locator.Register(() => new ModuleRepository(_dbi));
        Locator.Register(() => new GeometryRepository(_dbi));
        Locator.Register(() => new LumSearchRepository(_dbi));
        Locator.Register(() => new LampRepository(_dbi));
        Locator.Register(() => new HierarchyRepository(_dbi));
        Locator.Register(() => new ManufacturerInfoRepository(_dbi));
        Locator.Register(() => new ArticleRepository(_dbi));
        Locator.Register(() => new PhotometryRepository(_dbi));
        Locator.Register(() => new DatabaseLabelRepository(_dbi));
        Locator.Register(() => new CountryRepository(_dbi));
        Locator.Register(() => new RegionRepository(_dbi));
        Locator.Register(() => new AttributeRepository(_dbi));

        // The updater is created only on request. Without it no structure check runs and
        // ErrorsOnStructureUpdate stays empty.
        if (updateStructure)
        {
            _databaseStructureUpdater = new DatabaseStructureUpdater();
            // Receives this partly built instance. Repository-backed methods work here because the
            // locator is filled, but LumsearchDataAccess and UserPropertyProvider are still null.
            _databaseStructureUpdater.UpdateDatabaseIfRequired(this, false);
        }

        // Created after any structure update and given this instance. Dispose releases it before
        // the DBI.
        LumsearchDataAccess = new LumsearchAttributeDataAccess(this);

        // Used by the GetLuminaire… methods to add user properties when
        // ULDEngine.WriteUserDefinedProperties is set.
        UserPropertyProvider = new UserPropertyProvider(this);
    }

    public LumsearchAttributeDataAccess LumsearchDataAccess { get; }
    public UserPropertyProvider UserPropertyProvider { get; }

    /// <summary>
    /// Created with the instance and internal to the assembly. Nothing in this class writes to it.
    /// </summary>
    internal readonly DatabaseVersionInformation VersionInformation = new DatabaseVersionInformation();

    /// <summary>
    /// Returns the constructor's dbPath as it was given, without normalising it.
    /// </summary>
    public string PathToDatabaseFile {
        get { return _dbPath; }
    }

    /// <summary>
    /// Null when the constructor was called without a template, including through the
    /// single-argument constructor.
    /// </summary>
    public string ConnectionStringTemplate { get; }

    public IEnumerable<ErrorItem> ErrorsOnStructureUpdate {
        get {
            // Returns the updater's errors only when the constructor ran a structure update.
            // Otherwise it returns an empty sequence, never null.
            return _databaseStructureUpdater != null ? _databaseStructureUpdater.GetErrors() : Enumerable.Empty<ErrorItem>();
        }
    }

    /// <summary>
    /// Internal and settable, so code in the same assembly can replace the locator. Every
    /// forwarding method resolves through whatever locator is current.
    /// </summary>
    internal RepositoryLocator Locator { get; set; }

    /// <summary>
    /// Like every Use… property below, this reads and writes a flag on the RepositoryStorage
    /// resolved from the locator, which is the single storage built in the constructor.
    /// </summary>
    public bool LoadFileContentWithoutLdi {
        get { return Locator.Resolve<RepositoryStorage>().LoadFileContentWithoutLdi; }
        set { Locator.Resolve<RepositoryStorage>().LoadFileContentWithoutLdi = value; }
    }

    /// <summary>
    /// Exposes DBI's underlying connection objects. Opening or closing them directly also changes
    /// what State and OpenDBConnection see.
    /// </summary>
    public OleDbConnection OleDbConnection {
        get { return _dbi.OleDbConnection; }
    }

    public OleDatabaseConnection OleDatabaseConnection {
        get { return _dbi.OleDatabaseConnection; }
    }

    /// <summary>
    /// Static and read from DBI's static DBType, so it needs no instance. The raw value is cast to
    /// StructureEnums.DatabaseTypes unchecked, so a value with no matching member still comes
    /// through.
    /// </summary>
    public static StructureEnums.DatabaseTypes DBMSType => (StructureEnums.DatabaseTypes)DBI.DBType;

    public static string MinRequiredDBStructure => _minDBStructure;

    /// <summary>
    /// Static and acting on the shared file cache, so a new limit affects every instance until the
    /// next DBA constructor resets it from the settings.
    /// </summary>
    public static long FileCacheLimit {
        get { return _fileContentCache.Limit; }
        set { _fileContentCache.Limit = value; }
    }

    /// <summary>
    /// Flags set here are per storage, but the storage belongs to this instance. Another DBA keeps
    /// its own values, taken from DbaCacheSettings.Default when it was constructed.
    /// </summary>
    public bool UseFileContentCache {
        get { return Locator.Resolve<RepositoryStorage>().UseFileContentCache; }
        set { Locator.Resolve<RepositoryStorage>().UseFileContentCache = value; }
    }

    /// <summary>
    /// Per instance, unlike FileCacheLimit. It starts at DbaCacheSettings.Default.ItemCacheLimit.
    /// </summary>
    public long ItemCacheLimit {
        get { return _objectCache.Limit; }
        set { _objectCache.Limit = value; }
    }

    public int ItemCacheCount => _objectCache.ItemCount;

    /// <summary>
    /// Slot 0 of the counter array given to RepositoryStorage holds hits and slot 1 holds misses.
    /// ResetItemCacheStats zeroes both.
    /// </summary>
    public long ItemCacheHits => _objectCacheStats[0];

    public long ItemCacheMisses => _objectCacheStats[1];

    /// <summary>
    /// Starts at DbaCacheSettings.Default.ItemCacheStrategy and can be changed at any time on the
    /// instance.
    /// </summary>
    public CacheStrategy ItemCacheStrategy {
        get { return _objectCache.CacheStrategy; }
        set { _objectCache.CacheStrategy = value; }
    }

    /// <summary>
    /// The article cache is a second ObjectCache with its own limit and strategy, taken from the
    /// article-specific settings in the constructor.
    /// </summary>
    public long ArticleCacheLimit
    {
        get => _articleCache.Limit;
        set => _articleCache.Limit = value;
    }

    public int ArticleCacheCount => _articleCache.ItemCount;

    /// <summary>
    /// Same slot layout as the item counters: 0 holds hits, 1 holds misses. They are reset by
    /// ResetArticleCacheStats.
    /// </summary>
    public long ArticleCacheHits => _articleCacheStats[0];

    public long ArticleCacheMisses => _articleCacheStats[1];

    public CacheStrategy ArticleCacheStrategy
    {
        get => _articleCache.CacheStrategy;
        set => _articleCache.CacheStrategy = value;
    }

    /// <summary>
    /// Reports DBI's connection state. OpenDBConnection uses it to avoid reopening an open
    /// connection.
    /// </summary>
    public ConnectionState State => _dbi.State;

    /// <summary>
    /// Static, so it is shared by all instances. Its value is copied into RepositoryStorage only
    /// when a DBA is constructed.
    /// </summary>
    public static bool DeactivateFileCache { get; set; }

    /// <summary>
    /// Size of the shared static file cache, which counts content loaded through any DBA in the
    /// process.
    /// </summary>
    public static long CurrentFileCacheSize => _fileContentCache.CurrentSize;

    /// <summary>
    /// The catalogue, node, LDI, link, attribute, information, accessory, geometry, photo, lamp,
    /// spectrum and mounting flags below all follow the same pattern. Each starts from
    /// DbaCacheSettings.Default and acts on this instance's storage.
    /// </summary>
    public bool UseCatalogueCache {
        get { return Locator.Resolve<RepositoryStorage>().UseCatalogueCache; }
        set { Locator.Resolve<RepositoryStorage>().UseCatalogueCache = value; }
    }

    public bool UseNodeCache {
        get { return Locator.Resolve<RepositoryStorage>().UseNodeCache; }
        set { Locator.Resolve<RepositoryStorage>().UseNodeCache = value; }
    }

    public bool UseNodeCacheForAllNodeTypes {
        get { return Locator.Resolve<RepositoryStorage>().UseNodeCacheForAllNodeTypes; }
        set { Locator.Resolve<RepositoryStorage>().UseNodeCacheForAllNodeTypes = value; }
    }

    public bool UseLdiCache {
        get { return Locator.Resolve<RepositoryStorage>().UseLdiCache; }
        set { Locator.Resolve<RepositoryStorage>().UseLdiCache = value; }
    }

    public bool UseLinkCache {
        get { return Locator.Resolve<RepositoryStorage>().UseLinkCache; }
        set { Locator.Resolve<RepositoryStorage>().UseLinkCache = value; }
    }

    public bool UseLsAttributeCache {
        get { return Locator.Resolve<RepositoryStorage>().UseLsAttributeCache; }
        set { Locator.Resolve<RepositoryStorage>().UseLsAttributeCache = value; }
    }

    public bool UseInformationCache {
        get { return Locator.Resolve<RepositoryStorage>().UseInformationCache; }
        set { Locator.Resolve<RepositoryStorage>().UseInformationCache = value; }
    }

    public bool UseAccessoryCache {
        get { return Locator.Resolve<RepositoryStorage>().UseAccessoryCache; }
        set { Locator.Resolve<RepositoryStorage>().UseAccessoryCache = value; }
    }

    public bool UseGeometryDataCache {
        get { return Locator.Resolve<RepositoryStorage>().UseGeometryDataCache; }
        set { Locator.Resolve<RepositoryStorage>().UseGeometryDataCache = value; }
    }

    public bool UseGeometryLeoHeightCache {
        get { return Locator.Resolve<RepositoryStorage>().UseGeometryLeoHeightCache; }
        set { Locator.Resolve<RepositoryStorage>().UseGeometryLeoHeightCache = value; }
    }

    public bool UseGeometryModificationCache {
        get { return Locator.Resolve<RepositoryStorage>().UseGeometryModificationCache; }
        set { Locator.Resolve<RepositoryStorage>().UseGeometryModificationCache = value; }
    }

    public bool UsePhotoDataCache {
        get { return Locator.Resolve<RepositoryStorage>().UsePhotoDataCache; }
        set { Locator.Resolve<RepositoryStorage>().UsePhotoDataCache = value; }
    }

    public bool UseLampDataObjCache {
        get { return Locator.Resolve<RepositoryStorage>().UseLampDataObjCache; }
        set { Locator.Resolve<RepositoryStorage>().UseLampDataObjCache = value; }
    }

    public bool UseSpectrumCache {
        get { return Locator.Resolve<RepositoryStorage>().UseSpectrumCache; }
        set { Locator.Resolve<RepositoryStorage>().UseSpectrumCache = value; }
    }

    public bool UseMountingTypeIdCache {
        get { return Locator.Resolve<RepositoryStorage>().UseMountingTypeIdCache; }
        set { Locator.Resolve<RepositoryStorage>().UseMountingTypeIdCache = value; }
    }

    /// <summary>
    /// Unlike its neighbours, this flag is not set from the cache settings in the constructor, so
    /// it reads the storage's default until it is assigned here.
    /// </summary>
    public bool UseArticleStatusCache {
        get { return Locator.Resolve<RepositoryStorage>().UseArticleStatusCache; }
        set { Locator.Resolve<RepositoryStorage>().UseArticleStatusCache = value; }
    }

    public bool UseMountingCache {
        get { return Locator.Resolve<RepositoryStorage>().UseMountingCache; }
        set { Locator.Resolve<RepositoryStorage>().UseMountingCache = value; }
    }

    public bool UseFileContentTableCache {
        get { return Locator.Resolve<RepositoryStorage>().UseFileContentTableCache; }
        set { Locator.Resolve<RepositoryStorage>().UseFileContentTableCache = value; }
    }

    public bool UseFileContentTableCacheByFileNodeId {
        get { return Locator.Resolve<RepositoryStorage>().UseFileContentTableCacheByFileNodeId; }
        set { Locator.Resolve<RepositoryStorage>().UseFileContentTableCacheByFileNodeId = value; }
    }

    /// <summary>
    /// Per-instance caches and counters. They are passed to RepositoryStorage in the constructor,
    /// and the limit, count and strategy properties above read them here.
    /// </summary>
    readonly ObjectCache _objectCache = new ObjectCache();
    readonly ObjectCache _articleCache = new ObjectCache();
    /// <summary>
    /// Handed to RepositoryStorage as TempIdTable. Keys are Geometry instances, so lookups use
    /// Geometry's own equality. ClearCache does not empty it.
    /// </summary>
    readonly Dictionary<Geometry, object> _tempIDTable = new Dictionary<Geometry, object>();
    /// <summary>
    /// Two-slot arrays: index 0 counts hits and index 1 counts misses.
    /// </summary>
    readonly long[] _articleCacheStats = new long[2];
    readonly long[] _objectCacheStats = new long[2];

    /// <summary>
    /// Clears the static file cache, which empties it for every DBA in the process, along with this
    /// instance's item and article caches. The hit/miss counters and the temp ID table are left as
    /// they are.
    /// </summary>
    public void ClearCache()
    {
        _fileContentCache.Clear();
        _objectCache.Clear();
        _articleCache.Clear();
        // Also drops the static callback list of the lazy accessory loader, which is shared beyond
        // this instance.
        ULDAccessories.LazyULDAccessories.CallBacks.Clear();
    }

    public void OpenDBConnection()
    {
        // Opens only when the state is not Open. Calling it twice does nothing the second time,
        // while Closed or Broken states lead to an open attempt.
        if (State != ConnectionState.Open) _dbi.OpenDBConnection();
    }

    /// <summary>
    /// The transaction lives in the shared DBI. The bool transaction arguments on the methods below
    /// are passed on to repositories built over that same DBI.
    /// </summary>
    public void BeginTransaction()
    {
        _dbi.BeginTransaction();
    }

    /// <summary>
    /// Pairs with BeginTransaction on the same DBI. RollBackTransaction is the other way to finish.
    /// </summary>
    public void EndTransaction()
    {
        _dbi.EndTransaction();
    }

    public void RollBackTransaction()
    {
        _dbi.RollBackTransaction();
    }

    /// <summary>
    /// Closes the connection shared by every repository of this instance. OpenDBConnection can
    /// reopen it.
    /// </summary>
    public void CloseDBConnection()
    {
        _dbi.CloseDBConnection();
    }

    /// <summary>
    /// Zeroes both the hit and the miss slot. The cache contents are not touched.
    /// </summary>
    public void ResetItemCacheStats()
    {
        _objectCacheStats[0] = 0;
        _objectCacheStats[1] = 0;
    }

    /// <summary>
    /// Same as ResetItemCacheStats, but for the article counters.
    /// </summary>
    public void ResetArticleCacheStats()
    {
        _articleCacheStats[0] = 0;
        _articleCacheStats[1] = 0;
    }

    /// <summary>
    /// Raised through OnOperationFailed and OnOperationDebug, which the constructor hooks to the
    /// storage's events of the same names.
    /// </summary>
    public event DBAEventHandler OperationFailed;
    public event DBAEventHandler OperationDebug;

    /// <summary>
    /// Takes the same pair of inputs, accessory node IDs and the order flag, as
    /// SaveAccessoryCombination. GetAccessoryCombination looks a combination up by a hash string.
    /// </summary>
    public string ComputeAccessoryCombinationHash(IEnumerable<int> accessoryNodeIds, bool accessoryOrderMatters)
    {
        return Locator.Resolve<AccessoryRepository>().ComputeAccessoryCombinationHash(accessoryNodeIds, accessoryOrderMatters);
    }

    public string GetComment(int nodeId)
    {
        return Locator.Resolve<LampRepository>().GetComment(nodeId);
    }

    public List<Item> GetSpectrumItems()
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrumItems();
    }

    /// <summary>
    /// transaction defaults to false, as it does for most optional transaction arguments in this
    /// class.
    /// </summary>
    public List<Item> GetLDCItems(bool transaction = false)
    {
        return Locator.Resolve<FileRepository>().GetLDCItems(transaction);
    }

    public List<LanguageDependentInformation> GetGroupAssignmentList(int langId, int groupId, bool transaction)
    {
        return Locator.Resolve<GroupRepository>().GetGroupAssignmentList(langId, groupId, transaction);
    }

    /// <summary>
    /// The type ID and the subtype ID come from two separate repository calls, so a caller needing
    /// both makes two calls.
    /// </summary>
    public int GetNodeTypeID(int nodeId, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetNodeTypeId(nodeId, transaction);
    }

    public int GetNodeSubTypeID(int nodeId, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetNodeSubTypeId(nodeId, transaction);
    }

    /// <summary>
    /// langId defaults to 0 and transaction to false, so a one-argument call works.
    /// </summary>
    public List<DesignCategory> GetDesignCategoryList(int nodeId, int langId = 0, bool transaction = false)
    {
        return Locator.Resolve<DesignCategoryRepository>().GetDesignCategoryList(nodeId, langId, transaction);
    }

    public DesignCategory GetDesignCategory(int nodeId, int langId, bool transaction)
    {
        return Locator.Resolve<DesignCategoryRepository>().GetDesignCategory(nodeId, langId, transaction);
    }

    /// <summary>
    /// The overload with two IDs plus language is picked by the number of int arguments. Passing
    /// (nodeId, langId, transaction) reaches the one above instead.
    /// </summary>
    public DesignCategory GetDesignCategory(int dxId, int dcId, int langId, bool transaction)
    {
        return Locator.Resolve<DesignCategoryRepository>().GetDesignCategory(dxId, dcId, langId, transaction);
    }

    public List<DesignCategory> GetSearchCriteriaList(int langId, int searchCriteriaId, bool transaction)
    {
        return Locator.Resolve<DesignCategoryRepository>().GetSearchCriteriaList(langId, searchCriteriaId, transaction);
    }

    public List<LanguageDependentInformation> GetDCList(int langId, int designCriterionId, bool transaction)
    {
        return Locator.Resolve<DesignCategoryRepository>().GetDCList(langId, designCriterionId, transaction);
    }

    public List<Item> GetMountingPlaceList(int langID, bool transaction)
    {
        return Locator.Resolve<DesignCategoryRepository>().GetMountingPlaceList(langID, transaction);
    }

    public bool CheckIdentifier(string identifier, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().CheckIdentifier(identifier, transaction);
    }

    public int GetArticleIDByIdentifier(string identifier, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetArticleIDByIdentifier(identifier, transaction);
    }

    public List<Item> GetArticleDescriptionList(int langId, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetArticleDescriptionList(langId, transaction);
    }

    public List<Spectrum> GetSpectrumList()
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrumList();
    }

    /// <summary>
    /// The overloads with and without a transaction flag each call the repository overload of the
    /// same shape, so the flag is not defaulted here.
    /// </summary>
    public List<Spectrum> GetSpectrumList(int type)
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrumList(type);
    }

    public List<Spectrum> GetSpectrumList(int type, bool transaction)
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrumList(type, transaction);
    }

    public Spectrum GetSpectrum(int id)
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrum(id);
    }

    public Spectrum GetSpectrum(int id, bool transaction)
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrum(id, transaction);
    }

    public int GetLampTypeID(int nodeId, bool transaction)
    {
        return Locator.Resolve<DesignCategoryRepository>().GetLampTypeID(nodeId, transaction);
    }

    public int GetLuminaireInfoID(int mountingTypeId, int shape3dId, int lumDistTypeId, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireInfoID(mountingTypeId, shape3dId, lumDistTypeId, transaction);
    }

    public DataTable GetLuminaireTable(bool transaction = false)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireTable(transaction);
    }

    public DataTable GetLuminaireTable(List<int> articleNodeIDs, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireTable(articleNodeIDs, transaction);
    }

    public DataTable GetAvailableGeometries(int ralnerenMountingTypeId, int guiShapeId, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetAvailableGeometries(ralnerenMountingTypeId, guiShapeId, transaction);
    }

    public DataTable GetGeometryValues(int geoId, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetGeometryValues(geoId, transaction);
    }

    public DataTable GetLuminaireGeometry(int mountingTypeId, int shape3dId, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetLuminaireGeometry(mountingTypeId, shape3dId, transaction);
    }

    public int GetSpectrumID(int nodeId)
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrumId(nodeId);
    }

    public string GetSpectrumContent(int nodeId)
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrumContent(nodeId);
    }

    /// <summary>
    /// Marked obsolete in favour of the cache-backed overloads below, which go through the same
    /// FileRepository.
    /// </summary>
    [Obsolete("Use GetFileContentUsingFileCache for improved performance")]
    public byte[] GetFileContent(string checksum, bool transaction) =>  Locator.Resolve<FileRepository>().GetFileContent(checksum, transaction);

    /// <summary>
    /// Content can be fetched by file content ID or by checksum. The ID form defaults transaction
    /// to false, while the checksum form requires it.
    /// </summary>
    public byte[] GetFileContentUsingFileCache(int fileContentId, bool transaction = false) => Locator.Resolve<FileRepository>().GetFileContentUsingFileCache(fileContentId, transaction);

    public byte[] GetFileContentUsingFileCache(string checksum, bool transaction) => Locator.Resolve<FileRepository>().GetFileContentUsingFileCache(checksum, transaction);
 
    public Spectrum GetSpectrumByNodeID(int nodeId, bool transaction)
    {
        return Locator.Resolve<SpectrumRepository>().GetSpectrumByNodeId(nodeId, transaction);
    }

    /// <summary>
    /// The Check…InDB methods in this group return an int from the repository for the given object.
    /// This class does not interpret it.
    /// </summary>
    public int CheckGeometryHeightLEOInDB(GeometryHeightLEO geoHeightLeo, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().CheckGeometryHeightLEOInDB(geoHeightLeo, transaction);
    }

    public int CheckPhotometryMFInDB(PhotometryMF photoMf, bool transaction)
    {
        return Locator.Resolve<PhotometryRepository>().CheckPhotometryMFInDB(photoMf, transaction);
    }

    public int CheckInformationInDB(Information info, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckInformationInDB(info, transaction);
    }

    public int CheckLampMFInDB(LampMF lampMf, bool transaction)
    {
        return Locator.Resolve<LampRepository>().CheckLampMFInDB(lampMf, transaction);
    }

    public int CheckLanguageDependentInformationInDB(LanguageDependentInformation info, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckLanguageDependentInformationInDB(info, transaction);
    }

    /// <summary>
    /// Three overloads pick the repository overload by argument shape: the table only, the table
    /// plus an ID field name, or the table plus a dialDefined value.
    /// </summary>
    public int GetNextFreeID(string table, bool transaction = false)
    {
        return Locator.Resolve<StructureRepository>().GetNextFreeId(table, transaction);
    }

    public int GetNextFreeID(string table, string idField, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetNextFreeId(table, idField, transaction);
    }

    public int GetNextFreeID(string table, int dialDefined, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetNextFreeId(table, dialDefined, transaction);
    }

    /// <summary>
    /// The overload without a transaction flag calls the repository's one-argument SaveInformation.
    /// It is not the same as calling the two-argument form below with false.
    /// </summary>
    public bool SaveInformation(Information info)
    {
        return Locator.Resolve<StructureRepository>().SaveInformation(info);
    }

    // Updates the all ModificationLinks for a given Combination
    public bool UpdateModificationLink(int articleNodeId, int combiId, int modificationId, bool transaction)
    {
        // Defaults the product type to Luminaire.
        return UpdateModificationLink(StructureEnums.AccessoryProductType.Luminaire, articleNodeId, combiId, modificationId, transaction);
    }

    // Updates the all ModificationLinks for a given Combination
    public bool UpdateModificationLink(StructureEnums.AccessoryProductType apt, int articleNodeId, int combiId, int modificationId, bool transaction)
    {
        // Only Luminaire and Lamp are handled. Any other AccessoryProductType value reaches the
        // NotImplementedException below.
        if (apt == StructureEnums.AccessoryProductType.Luminaire) {
            return Locator.Resolve<AccessoryRepository>().UpdateLuminaireModificationLink(articleNodeId, combiId, modificationId,transaction);
        }
        if (apt == StructureEnums.AccessoryProductType.Lamp) {
            return Locator.Resolve<AccessoryRepository>().UpdateLampModificationLink(articleNodeId, combiId, modificationId, transaction);
        }
        throw new NotImplementedException();
    }

    // Get ModificationID from Combination
    public int GetModificationNodeId(int articleNodeId, int combiId, bool transaction)
    {
        // Defaults to Luminaire, like the other overloads in this group that take no product type.
        return  GetModificationNodeId(StructureEnums.AccessoryProductType.Luminaire, articleNodeId, combiId, transaction);
    }

    // Get ModificationID from Combination
    public int GetModificationNodeId(StructureEnums.AccessoryProductType apt, int articleNodeId, int combiId, bool transaction)
    {
        // Chooses the luminaire or lamp lookup. Other product types throw NotImplementedException
        // instead of returning a value.
        if (apt == StructureEnums.AccessoryProductType.Luminaire)
        {
            return Locator.Resolve<AccessoryRepository>().GetModificationNodeIdForLuminaire(articleNodeId, combiId, transaction);
        }
        if (apt == StructureEnums.AccessoryProductType.Lamp)
        {
            return Locator.Resolve<AccessoryRepository>().GetModificationNodeIdForLamp(articleNodeId, combiId, transaction);
        }
        throw new NotImplementedException();
    }

    /// <summary>
    /// Single-ID and list overloads exist for luminaires and lamps. C# picks between them by the
    /// argument type, int or List&lt;int&gt;.
    /// </summary>
    public List<int> GetAccessoryCombinationsFromSelectedLuminaire(int articleNodeId, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetAccessoryCombinationsFromSelectedLuminaire(articleNodeId, transaction);
    }

    public List<int> GetAccessoryCombinationsFromSelectedLamp(int lampNodeId, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetAccessoryCombinationsFromSelectedLamp(lampNodeId, transaction);
    }

    public List<int> GetAccessoryCombinationsFromSelectedLuminaire(List<int> articleNodeIds, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetAccessoryCombinationsFromSelectedLuminaire(articleNodeIds, transaction);
    }

    public List<int> GetAccessoryCombinationsFromSelectedLamp(List<int> lampNodeIds, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetAccessoryCombinationsFromSelectedLamp(lampNodeIds, transaction);
    }

    // Gets Accessories from given combination
    public List<int> GetAccessoriesFromCombination(int combiId, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetAccessoriesFromCombination(combiId, transaction);
    }

    // Gets Accessories by accessory type
    public List<int> GetLuminaireAccessoriesByType(StructureEnums.AccessoryType accessoryType, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetLuminaireAccessoriesByType(accessoryType, transaction);
    }

    // Gets Accessories by accessory type
    public List<int> GetLampAccessoriesByType(StructureEnums.AccessoryType accessoryType, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetLampAccessoriesByType(accessoryType, transaction);
    }

    // Get AccessoryCombinationID from Hash
    public int GetAccessoryCombination(string hash, bool transaction)
    {
        // Looks a combination up by hash string. ComputeAccessoryCombinationHash builds such a
        // string from accessory IDs.
        return Locator.Resolve<AccessoryRepository>().GetAccessoryCombination(hash, transaction);
    }

    // Get number of LuminaireArticle
    public int GetAccessoryCombinationUseCount(int combiId, bool transaction)
    {
        // Defaults to Luminaire. The general overload throws for any product type other than
        // Luminaire or Lamp.
        return GetAccessoryCombinationUseCount(StructureEnums.AccessoryProductType.Luminaire, combiId, transaction);
    }

    // Get number of referenced accessory combinations
    public int GetAccessoryCombinationUseCount(StructureEnums.AccessoryProductType apt, int combiId, bool transaction)
    {
        // Same two-way dispatch as above: luminaire count, lamp count, and NotImplementedException
        // for anything else.
        if (apt == StructureEnums.AccessoryProductType.Luminaire)
        {
            return Locator.Resolve<AccessoryRepository>().GetLuminaireAccessoryCombinationUseCount(combiId, transaction);
        }
        if (apt == StructureEnums.AccessoryProductType.Lamp)
        {
            return Locator.Resolve<AccessoryRepository>().GetLampAccessoryCombinationUseCount(combiId, transaction);
        }
        throw new NotImplementedException();
    }
    
    public bool HasAccessoryCombination(int articleNodeId, int combiId, bool transaction)
    {
        // Defaults to Luminaire.
        return HasAccessoryCombination(StructureEnums.AccessoryProductType.Luminaire, articleNodeId, combiId, transaction);
    }

    public bool HasAccessoryCombination(StructureEnums.AccessoryProductType apt, int articleNodeId, int combiId, bool transaction)
    {
        // Unlike its siblings this method does not throw. A Lamp goes to the lamp check, a
        // Luminaire to the luminaire check, and any other value returns false.
        if (apt == StructureEnums.AccessoryProductType.Lamp)
        {
            return Locator.Resolve<AccessoryRepository>().HasLampAccessoryCombination(articleNodeId, combiId, transaction);
        }
        // The && short-circuits, so for a non-Luminaire value the repository is never called.
        return apt == StructureEnums.AccessoryProductType.Luminaire && Locator.Resolve<AccessoryRepository>().HasLuminaireAccessoryCombination(articleNodeId, combiId, transaction);
    }

    /// <summary>
    /// Takes the ordered ID list and the same order flag that ComputeAccessoryCombinationHash
    /// takes.
    /// </summary>
    public int SaveAccessoryCombination(List<int> accessoryIds, bool accessoryOrderMatters, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().SaveAccessoryCombination(accessoryIds, accessoryOrderMatters, transaction);
    }

    /// <summary>
    /// The two luminaire-default overloads differ only in whether a modification ID is passed.
    /// </summary>
    public bool SaveAccessoryCombiModification(int articleNodeId, int combiId, int modificationId, bool transaction)
    {
        return SaveAccessoryCombiModification(StructureEnums.AccessoryProductType.Luminaire, articleNodeId, combiId, modificationId, transaction);
    }

    public bool SaveAccessoryCombiModification(int articleNodeId, int combiId, bool transaction)
    {
        return SaveAccessoryCombiModification(StructureEnums.AccessoryProductType.Luminaire, articleNodeId, combiId, transaction);
    }

    /// <summary>
    /// Luminaire and Lamp are routed to different repository methods. Any other product type throws
    /// NotImplementedException.
    /// </summary>
    public bool SaveAccessoryCombiModification(StructureEnums.AccessoryProductType apt, int articleNodeId, int combiId, int modificationId, bool transaction)
    {
        if (apt == StructureEnums.AccessoryProductType.Luminaire)
        {
            return Locator.Resolve<AccessoryRepository>().SaveLuminaireAccessoryCombiModification(articleNodeId, combiId, modificationId, transaction);
        }
        if (apt == StructureEnums.AccessoryProductType.Lamp)
        {
            return Locator.Resolve<AccessoryRepository>().SaveLampAccessoryCombiModification(articleNodeId, combiId, modificationId, transaction);
        }
        throw new NotImplementedException();
    }

    /// <summary>
    /// Same dispatch as the overload above, without a modification ID.
    /// </summary>
    public bool SaveAccessoryCombiModification(StructureEnums.AccessoryProductType apt, int articleNodeId, int combiId, bool transaction)
    {
        if (apt == StructureEnums.AccessoryProductType.Luminaire)
        {
            return Locator.Resolve<AccessoryRepository>().SaveLuminaireAccessoryCombiModification(articleNodeId, combiId, transaction);
        }
        if (apt == StructureEnums.AccessoryProductType.Lamp)
        {
            return Locator.Resolve<AccessoryRepository>().SaveLampAccessoryCombiModification(articleNodeId, combiId, transaction);
        }
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Takes no transaction flag and calls the repository's single-argument SaveLampMF.
    /// </summary>
    public bool SaveLampMF(LampMF lampMf)
    {
        return Locator.Resolve<LampRepository>().SaveLampMF(lampMf);
    }

    public bool SaveInformation(Information info, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().SaveInformation(info, transaction);
    }

    public bool SaveLanguageDependentInformation(LanguageDependentInformation info)
    {
        return Locator.Resolve<StructureRepository>().SaveLanguageDependentInformation(info);
    }

    public bool SaveSpectrum(Spectrum spec, bool transaction)
    {
        return Locator.Resolve<SpectrumRepository>().SaveSpectrum(spec, transaction);
    }

    public void DeleteSpectrum(int spectrumId, bool transaction)
    {
        Locator.Resolve<SpectrumRepository>().DeleteSpectrum(spectrumId, transaction);
    }

    /// <summary>
    /// childNodeSubType has no default, so transaction can only be left out when the subtype is
    /// passed. The three-argument form below takes the type and the flag.
    /// </summary>
    public void DeleteNodeLinkByChildNodeType(int parentNodeId, int childNodeType, int childNodeSubType, bool transaction = false)
    {
        Locator.Resolve<StructureRepository>().DeleteNodeLinkByChildNodeType(parentNodeId, childNodeType, childNodeSubType, transaction);
    }


    public void DeleteNodeLinkByChildNodeType(int parentNodeId, int childNodeType, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteNodeLinkByChildNodeType(parentNodeId, childNodeType, transaction);
    }

    /// <summary>
    /// Takes parent and child table names. The overload further down takes only a child table name.
    /// </summary>
    public void DeleteLink(int parentId, StructureEnums.TableNames parentTable, int childId, StructureEnums.TableNames childTable, bool transaction = false)
    {
        Locator.Resolve<StructureRepository>().DeleteLink(parentId, parentTable, childId, childTable, transaction);
    }

    /// <summary>
    /// SaveLampData and UpdateLampData both take the whole LampDataObj and no transaction flag.
    /// Which one to call is the caller's choice.
    /// </summary>
    public bool SaveLampData(LampDataObj lampData)
    {
        return Locator.Resolve<LampRepository>().SaveLampData(lampData);
    }

    public bool UpdateLampData(LampDataObj lampData)
    {
        return Locator.Resolve<LampRepository>().UpdateLampData(lampData);
    }

    /// <summary>
    /// Both delete methods here act on the links of one node. Information links and
    /// language-dependent information links are removed by separate calls.
    /// </summary>
    public void DeleteAllInfoLinks(int nodeId, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteAllInfoLinks(nodeId, transaction);
    }

    public void DeleteAllLangDepInfoLinks(int nodeId, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteAllLangDepInfoLinks(nodeId, transaction);
    }

    /// <summary>
    /// Returns the repository's int for the file's content. Callers use it together with SaveFile
    /// and SaveFileWithoutNode.
    /// </summary>
    public int CheckFileContentInDB(File file, bool transaction)
    {
        return Locator.Resolve<FileRepository>().CheckFileContentInDB(file, transaction);
    }

    public DataTable GetFileNodesWithSortNo(int parentNodeId, bool transaction)
    {
        return Locator.Resolve<FileRepository>().GetFileNodesWithSortNo(parentNodeId, transaction);
    }

    public List<int> GetFileNodeIDList(int parentId, bool transaction)
    {
        return Locator.Resolve<FileRepository>().GetFileNodeIDList(parentId, transaction);
    }

    /// <summary>
    /// Obsolete in favour of GetFileListWithSortNoUsingCache, which takes the same arguments.
    /// </summary>
    [Obsolete("Use GetFileListWithSortNoUsingCache for improved performance")]
    public List<NumberedObject> GetFileListWithSortNo(int parentNodeId, bool transaction) => Locator.Resolve<FileRepository>().GetFileListWithSortNo(parentNodeId, transaction);

    public List<NumberedObject> GetFileListWithSortNoUsingCache(int parentNodeId, bool transaction) => Locator.Resolve<FileRepository>().GetFileListWithSortNoUsingCache(parentNodeId, transaction);
        
    public List<NumberedObject> GetIncompleteFileListWithSortNo(int parentNodeId, bool transaction) =>
        Locator.Resolve<FileRepository>().GetIncompleteFileListWithSortNo(parentNodeId, transaction);


    /// <summary>
    /// This obsolete overload defaults transaction to false. The three-argument form below lets the
    /// caller choose whether the cache is used.
    /// </summary>
    [Obsolete("Use GetFile(fileNodeID, true, transaction) for improved performance")]

    public File GetFile(int fileNodeId, bool transaction = false) => Locator.Resolve<FileRepository>().GetFile(fileNodeId, transaction);
        

    public File GetFile(int fileNodeId, bool usingCache, bool transaction) => Locator.Resolve<FileRepository>().GetFile(fileNodeId, usingCache, transaction);

    /// <summary>
    /// Like GetFile with a cache choice, but resolved through the repository's reduced-image path.
    /// </summary>
    public File GetReducedImageFile(int fileNodeID, bool usingCache, bool transaction) => Locator.Resolve<FileRepository>().GetReducedImageFile(fileNodeID, usingCache, transaction);

    /// <summary>
    /// Loads a File through the repository's method that, by contract, leaves out the content
    /// bytes.
    /// </summary>
    public File GetFileWithoutContent(int fileNodeId, bool transaction)
    {
        return Locator.Resolve<FileRepository>().GetFileWithoutContent(fileNodeId, transaction);
    }

    public File GetNewFileNodeByFileNameID(int fileNameId, StructureEnums.NodeSubTypes nodeSubType, bool transaction)
    {
        return Locator.Resolve<FileRepository>().GetNewFileNodeByFileNameID(fileNameId, nodeSubType, transaction);
    }

    [Obsolete("Use GetFileListUsingCache for improved performance")]
    public List<File> GetFileList(int nodeID, bool transaction) => Locator.Resolve<FileRepository>().GetFileList(nodeID, transaction);

    public DataTable GetFileTable(bool transaction) => Locator.Resolve<FileRepository>().GetFileTable(transaction);

    public DataTable GetLangDepInfoTopNodes(int langDepInfoId, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetLangDepInfoTopNodes(langDepInfoId, transaction);
    }

    public List<int> GetMountingTypeIDs(int langDepInfoId, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().GetMountingTypeIDs(langDepInfoId, transaction);
    }

    /// <summary>
    /// The overload with sortNo is picked when three arguments are given. The two-argument form
    /// above takes no sort number.
    /// </summary>
    public DataTable GetLangDepInfoTopNodes(int langDepInfoId, int sortNo, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetLangDepInfoTopNodes(langDepInfoId, sortNo, transaction);
    }

    public int GetFileNameID(string fileName, int fileContentId, bool transaction)
    {
        return Locator.Resolve<FileRepository>().GetFileNameID(fileName, fileContentId, transaction);
    }

    public void AddLoggingInformation(StructureEnums.LoggingEvent logEvent, string toolVersion, string manufacturer, string description, bool transaction)
    {
        Locator.Resolve<StructureRepository>().AddLoggingInformation(logEvent, toolVersion, manufacturer, description, transaction);
    }

    

    /// <summary>
    /// Static, so it needs no open connection. File.WriteAllBytes creates the file or overwrites an
    /// existing one at the path with the embedded template bytes.
    /// </summary>
    public static void CreateDatabaseFromTemplate(string pathToDatabase)
    {
        System.IO.File.WriteAllBytes(pathToDatabase, FileResource.TemplateDatabase);
    }

    public int SaveTemplate(Template template, bool transaction)
    {
        return Locator.Resolve<TemplateRepository>().SaveTemplate(template, transaction);
    }

    public void DeleteTemplate(int nodeId, bool transaction)
    {
        Locator.Resolve<TemplateRepository>().DeleteTemplate(nodeId, transaction);
    }

    /// <summary>
    /// transaction defaults to false. SaveFileWithoutNode requires both an update flag and a
    /// transaction flag.
    /// </summary>
    public int SaveFile(File file, bool transaction = false)
    {
        return Locator.Resolve<FileRepository>().SaveFile(file, transaction);
    }

    public int SaveFileWithoutNode(File file, bool update, bool transaction)
    {
        return Locator.Resolve<FileRepository>().SaveFileWithoutNode(file, update, transaction);
    }

    /// <summary>
    /// Both list savers take the whole BasicObject, and the repository decides which of its lists
    /// to write.
    /// </summary>
    public void SaveInformationList(BasicObject baseObj, bool transaction)
    {
        Locator.Resolve<StructureRepository>().SaveInformationList(baseObj, transaction);
    }

    public void SaveLangDepInfoList(BasicObject baseObj, bool transaction)
    {
        Locator.Resolve<StructureRepository>().SaveLangDepInfoList(baseObj, transaction);
    }

    /// <summary>
    /// Takes no transaction flag. newGroup is passed on to the repository unchanged.
    /// </summary>
    public int SaveGroup(Group groupItem, bool newGroup)
    {
        return Locator.Resolve<GroupRepository>().SaveGroup(groupItem, newGroup);
    }

    /// <summary>
    /// The overloads differ in result type. With a node ID they return instances; without one they
    /// return plain LanguageDependentInformation.
    /// </summary>
    public List<LanguageDependentInformationInstance> GetAllLDI(int nodeId, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetAllLDI(nodeId, transaction);
    }

    public List<LanguageDependentInformation> GetAllLDI(bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetAllLDI(transaction);
    }

    /// <summary>
    /// Returns the repository's int count or result unchanged.
    /// </summary>
    public int CheckAndCorrectUpdateGUIDs(bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckAndCorrectUpdateGUIDs(transaction);
    }

    /// <summary>
    /// Returns a LoggingEvent value, which AddLoggingInformation can take as its first argument.
    /// </summary>
    public StructureEnums.LoggingEvent SetMissingArticleUpdateGuids()
    {
        return Locator.Resolve<ArticleRepository>().SetMissingArticleUpdateGuids();
    }

    public Information CreateUpdateGuid(bool useTransaction)
    {
        return Locator.Resolve<StructureRepository>().CreateUpdateGuid(useTransaction);
    }

    /// <summary>
    /// The label is passed as given. transaction defaults to false.
    /// </summary>
    public int CreateNewNode(int nodeTypeId, int nodeSubTypeId, string label, bool transaction = false)
    {
        return Locator.Resolve<StructureRepository>().CreateNewNode(nodeTypeId, nodeSubTypeId, label, transaction);
    }

    /// <summary>
    /// The list form takes parallel parent and child ID lists with one child table. The single form
    /// below takes one pair.
    /// </summary>
    public void DeleteLinks(List<int> parentIds, List<int> childIds, StructureEnums.TableNames childTableNameId, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteLinks(parentIds, childIds, childTableNameId, transaction);
    }

    public void DeleteLink(int parentId, int childId, StructureEnums.TableNames childTableNameId, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteLink(parentId, childId, childTableNameId, transaction);
    }
    
    /// <summary>
    /// Takes no transaction flag. newNode is passed on unchanged.
    /// </summary>
    public int SaveSimpleLuminaire(Article luminaire, bool newNode)
    {
        return Locator.Resolve<ArticleRepository>().SaveSimpleLuminaire(luminaire, newNode);
    }

    public void SaveFileList(int baseObjectId, List<File> fileList, bool transaction)
    {
        Locator.Resolve<FileRepository>().SaveFileList(baseObjectId, fileList, transaction);
    }

    /// <summary>
    /// childTableNameId is a plain int here, while the neighbouring link methods take
    /// StructureEnums.TableNames.
    /// </summary>
    public void DeleteLinkByChildType(int parentId, int childTableNameId, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteLinkByChildType(parentId, childTableNameId, transaction);
    }

    /// <summary>
    /// The status is a raw int. GetArticleStatus returns the same kind of value.
    /// </summary>
    public void SaveArticleStatus(int articleId, int status, bool transaction)
    {
        Locator.Resolve<ArticleRepository>().SaveArticleStatus(articleId, status, transaction);
    }

    public void UpdateArticleLastModified(int articleId, bool transaction)
    {
        Locator.Resolve<ArticleRepository>().UpdateArticleLastModified(articleId, transaction);
    }

    /// <summary>
    /// GetArticleInfoId and GetArticleNodeId go in opposite directions between an article ID and
    /// its info ID.
    /// </summary>
    public int GetArticleInfoId(int articleId, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetArticleInfoId(articleId, transaction);
    }

    public int GetArticleNodeId(int articleInfoId, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetArticleNodeId(articleInfoId, transaction);
    }

    /// <summary>
    /// Lets a caller test for a status before calling GetArticleStatus.
    /// </summary>
    public bool HasArticleStatus(int articleId, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().HasArticleStatus(articleId, transaction);
    }

    public int GetArticleStatus(int articleId, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetArticleStatus(articleId, transaction);
    }

    public int SaveMountingOptionals(MountingOptional mountOpt, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().SaveMountingOptionals(mountOpt, transaction);
    }

    public Modification GetModification(int nodeId, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetModification(nodeId, transaction);
    }

    public void DeleteModification(int nodeId, bool transaction)
    {
        Locator.Resolve<AccessoryRepository>().DeleteModification(nodeId, transaction);
    }

    /// <summary>
    /// Deletes by node ID through AccessoryRepository. DeleteAccessoryCombination removes
    /// combinations separately.
    /// </summary>
    public void DeleteAccessory(int nodeId, bool transaction)
    {
        Locator.Resolve<AccessoryRepository>().DeleteAccessory(nodeId, transaction);
    }

    public ModificationCombi GetModificationCombi(int nodeId, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetModificationCombi(nodeId, transaction);
    }

    /// <summary>
    /// This overload saves the combination with whatever NodeSubType it already carries. The
    /// product-type overload below sets the subtype first.
    /// </summary>
    public int SaveModificationCombi(ModificationCombi modCombi, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().SaveModificationCombi(modCombi, transaction);
    }

    public int SaveModification(Modification mod, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().SaveModification(mod, transaction);
    }

    public int SaveModificationCombi(StructureEnums.AccessoryProductType apt, ModificationCombi modCombi, bool transaction)
    {
        // Starts from Accessory and switches only for Lamp. Luminaire, or any other product type,
        // therefore saves as Accessory. For example, apt = Lamp gives (int)NodeSubTypes.Lamp.
        var val = StructureEnums.NodeSubTypes.Accessory;
        if (apt == StructureEnums.AccessoryProductType.Lamp)
            val = StructureEnums.NodeSubTypes.Lamp;

        // Changes the caller's object in place, so the new subtype stays on modCombi after the
        // call.
        modCombi.NodeSubType = (int)val;
        // Every modification in the combination gets the same subtype. A null Modifications list
        // throws before anything is saved, and an empty one leaves only the combination changed.
        foreach (var modification in modCombi.Modifications)
            modification.NodeSubType = (int)val;

        // Calls the two-argument overload, so the save path is the same once the subtypes are set.
        return SaveModificationCombi(modCombi, transaction);
    }

    public int SaveModification(StructureEnums.AccessoryProductType apt, Modification mod, bool transaction)
    {
        // Same mapping as for combinations: Lamp gives the lamp subtype and every other product
        // type gives Accessory. It overwrites the caller's value.
        if (apt == StructureEnums.AccessoryProductType.Lamp)
            mod.NodeSubType = (int) StructureEnums.NodeSubTypes.Lamp;
        else
            mod.NodeSubType = (int)StructureEnums.NodeSubTypes.Accessory;

        return SaveModification(mod, transaction);
    }

    public Accessory GetAccessory(int nodeId, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetAccessory(nodeId, transaction);
    }

    public int SaveAccessoryLuminaire(Accessory accessory, bool transaction)
    {
        // Overwrites any subtype the caller set, so this method always saves as Accessory.
        accessory.NodeSubType = (int)StructureEnums.NodeSubTypes.Accessory;
        return Locator.Resolve<AccessoryRepository>().SaveAccessory(accessory, transaction);
    }

    public int SaveAccessoryLamp(Accessory accessory, bool transaction)
    {
        // Overwrites the subtype with Lamp before saving.
        accessory.NodeSubType = (int)StructureEnums.NodeSubTypes.Lamp;
        return Locator.Resolve<AccessoryRepository>().SaveAccessory(accessory, transaction);
    }

    /// <summary>
    /// Saves with the NodeSubType already on the object, unlike the two methods above.
    /// </summary>
    public int SaveAccessory(Accessory accessory, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().SaveAccessory(accessory, transaction);
    }

    public int SaveMounting(Mounting mount, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().SaveMounting(mount, transaction);
    }

    public int SaveGeometryCombi(GeometryCombi geoCombi, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().SaveGeometryCombi(geoCombi, transaction);
    }

    public int SaveGeometryCombiOptional(GeometryCombiOptional geoCombiOpt, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().SaveGeometryCombiOptional(geoCombiOpt, transaction);
    }

    public int SaveGeometryOptional(GeometryOptional geoOpt, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().SaveGeometryOptional(geoOpt, transaction);
    }

    /// <summary>
    /// axis is passed through as a raw int. This class does not check its range.
    /// </summary>
    public int SaveGeometryModification(GeometryModification geoMod, int axis, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().SaveGeometryModification(geoMod, axis, transaction);
    }

    public int SaveGeometry(Geometry geo, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().SaveGeometry(geo, transaction);
    }

    public int SaveGeometryHeightLEO(GeometryHeightLEO geoHeightData, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().SaveGeometryHeightLEO(geoHeightData, transaction);
    }

    public int SavePhotometryData(PhotometryData photoData, bool transaction)
    {
        return Locator.Resolve<PhotometryRepository>().SavePhotometryData(photoData, transaction);
    }

    public int SaveGeometryData(GeometryData geoData, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().SaveGeometryData(geoData, transaction);
    }

    /// <summary>
    /// Takes no transaction flag, while DeleteModule and GetModule do.
    /// </summary>
    public int SaveModule(Module module)
    {
        return Locator.Resolve<ModuleRepository>().SaveModule(module);
    }

    public void DeleteModule(int moduleId, bool transaction)
    {
        Locator.Resolve<ModuleRepository>().DeleteModule(moduleId, transaction);
    }

    /// <summary>
    /// transaction defaults to false. DeleteLamp below defaults it to true.
    /// </summary>
    public void DestroyLamp(int lampId, bool transaction = false)
    {
        Locator.Resolve<LampRepository>().DestroyLamp(lampId, transaction);
    }

    public void DeleteFilter(int filterId, bool transaction)
    {
        Locator.Resolve<FilterRepository>().DeleteFilter(filterId, transaction);
    }

    public Module GetModule(int moduleId, int langId, bool transaction)
    {
        return Locator.Resolve<ModuleRepository>().GetModule(moduleId, langId, transaction);
    }

    /// <summary>
    /// GetFilter and SaveFilter take the same Filter type, so a loaded filter can be saved back.
    /// </summary>
    public Filter GetFilter(int filterNodeID, bool transaction)
    {
        return Locator.Resolve<FilterRepository>().GetFilter(filterNodeID, transaction);
    }
    public int SaveFilter(Filter filter, bool transaction)
    {
        return Locator.Resolve<FilterRepository>().SaveFilter(filter, transaction);
    }

    // User Management
    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public DataTable GetUserTable()
    {
        // Goes through DatabaseRepository like the other user management calls. It carries the
        // same obsolete marker as CreateUser and ChangeUserPassword.
        return Locator.Resolve<DatabaseRepository>().GetUserTable();
    }

    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public void CreateUser(string userName, string password) => Locator.Resolve<DatabaseRepository>().CreateUser(userName, password);

    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public void ChangeUserPassword(string userName, string password) => Locator.Resolve<DatabaseRepository>().ChangeUserPassword(userName, password);
    
    // Delete user from access database
    public bool DeleteUser(string userName)
    {
        // The only user management method here without the obsolete marker. It returns the
        // repository's bool.
        return Locator.Resolve<DatabaseRepository>().DeleteUser(userName);
    }

    /// <summary>
    /// Takes no transaction flag. newNode is passed on unchanged.
    /// </summary>
    public int SaveLamp(LampGeometry lamp, bool newNode)
    {
        return Locator.Resolve<LampRepository>().SaveLamp(lamp, newNode);
    }

    /// <summary>
    /// Compare DeleteLamp and DeleteGroup, which also take a removeLinks flag.
    /// </summary>
    public void DeleteNode(int nodeID, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteNode(nodeID, transaction);
    }

    /// <summary>
    /// Returns the repository's int. transaction defaults to false.
    /// </summary>
    public int CleanUpDatabase(bool transaction = false)
    {
        return Locator.Resolve<StructureRepository>().CleanUpDatabase( transaction);
    }

    /// <summary>
    /// Takes both a table ID and a table name and passes both on as given.
    /// </summary>
    public List<int> GetOrphans (int tableId, string tableName, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetOrphans(tableId, tableName , transaction);
    }

    public int CleanUpArticleInfos (bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CleanUpArticleInfos( transaction);
    }

    public void CleanUpUnusedInfos(bool transaction = false)
    {
        Locator.Resolve<StructureRepository>().CleanUpUnusedInfos(transaction);
    }

    /// <summary>
    /// Takes no arguments and returns the repository's bool.
    /// </summary>
    public bool ImportEnums()
    {
        return Locator.Resolve<StructureRepository>().ImportEnums();
    }

    public void DeleteLinks(int parentID, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteLinks(parentID, transaction);
    }

    public void DeleteAllNodeLinks(int parentID, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteAllNodeLinks(parentID, transaction);
    }

    public void DeleteAllGroupLinks(int parentID, bool transaction)
    {
        Locator.Resolve<GroupRepository>().DeleteAllGroupLinks(parentID, transaction);
    }

    public void DeleteAllDesignCategorieLinks(int parentID, bool transaction)
    {
        Locator.Resolve<DesignCategoryRepository>().DeleteAllDesignCategorieLinks(parentID, transaction);
    }

    public int GetLampPhotometryFileNodeID(int lampNodeID, bool transaction)
    {
        return Locator.Resolve<LampRepository>().GetLampPhotometryFileNodeID( lampNodeID, transaction);
    }

    /// <summary>
    /// The Check…Orphans methods each return a CheckInfo from StructureRepository for one kind of
    /// record.
    /// </summary>
    public CheckInfo CheckLangDepInfoOrphans(bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckLangDepInfoOrphans( transaction);
    }

    public CheckInfo CheckInformationOrphans(bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckInformationOrphans( transaction);
    }

    public CheckInfo CheckLampMFOrphans(bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckLampMFOrphans( transaction);
    }

    public CheckInfo CheckGeoHeightLEOOrphans(bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckGeoHeightLEOOrphans( transaction);
    }

    public List<Item> GetArticlesByStatus(StructureEnums.ArticleStatus articleStatus, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetArticlesByStatus(articleStatus, transaction);
    }

    /// <summary>
    /// The overloads differ by argument shape. One takes a single status; the list overloads take
    /// included and excluded status lists, and the name suffixes pick different repository queries.
    /// </summary>
    public DataTable GetLuminaireTableByStatus(StructureEnums.ArticleStatus articleStatus, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireTableByStatus(articleStatus, transaction);
    }

    public DataTable GetLuminaireTableByStatus(List<StructureEnums.ArticleStatus> articleStatiIncluded, List<StructureEnums.ArticleStatus> articleStatiExcluded, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireTableByStatus(articleStatiIncluded, articleStatiExcluded, transaction);
    }

    public DataTable GetLuminaireTableByStatusIncANDExcOR(List<StructureEnums.ArticleStatus> articleStatiIncluded, List<StructureEnums.ArticleStatus> articleStatiExcluded, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireTableByStatusIncANDExcOR(articleStatiIncluded, articleStatiExcluded, transaction);
    }

    public DataTable GetLuminaireTableByStatusOR(List<StructureEnums.ArticleStatus> articleStatiIncluded, List<StructureEnums.ArticleStatus> articleStatiExcluded, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireTableByStatusOR(articleStatiIncluded, articleStatiExcluded, transaction);
    }

    public DataTable GetLuminaireTableWithoutStatus(StructureEnums.ArticleStatus articleStatus, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireTableWithoutStatus(articleStatus, transaction);
    }

    /// <summary>
    /// Served by LumSearchRepository rather than ArticleRepository. Both flags are passed on as
    /// given.
    /// </summary>
    public DataTable GetLuminaireTableForLumSearchImport(bool removeUnusedArticles, bool useTransaction)
    {
        return Locator.Resolve<LumSearchRepository>().GetLuminaireTableForLumSearchImport(removeUnusedArticles, useTransaction);
    }

    public List<int> GetNodeIdsWithInformation(Information information, bool useTransaction)
    {
        return Locator.Resolve<StructureRepository>().GetNodeIdsWithInformation(information, useTransaction);
    }

    /// <summary>
    /// orderByField is passed on as a raw string.
    /// </summary>
    public DataTable GetLuminaireTableWithoutStatusOrderBy(StructureEnums.ArticleStatus articleStatus, string orderByField, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireTableWithoutStatusOrderBy(articleStatus,orderByField , transaction);
    }

    public DataTable GetLampTableWithoutStatusOrderBy(bool transaction)
    {
        return Locator.Resolve<LampRepository>().GetLampTableWithoutStatusOrderBy(transaction);
    }

    public DataTable GetLuminaireWithAccessoryTableWithoutStatusOrderBy(StructureEnums.ArticleStatus articleStatus, string orderByField, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetLuminaireWithAccessoryTableWithoutStatusOrderBy(articleStatus, orderByField , transaction);
    }

    public DataTable GetLampWithAccessoryTableWithoutStatus()
    {
        return Locator.Resolve<AccessoryRepository>().GetLampWithAccessoryTableWithoutStatus();
    }

    /// <summary>
    /// Compare GetNoNodesByType and GetNoEntries below, which count a subset.
    /// </summary>
    public int GetNoNodes(bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetNoNodes(transaction);
    }

    /// <summary>
    /// Some databases may be corrupted on access level without crawling into the InvalidOperationException.
    /// If you encounter these magic exceptions, you may try to repair the database uses by your customer it with this magic.
    /// </summary>
    public void RepairAndCompactDatabase(TimeSpan? waitForExit = null) => Locator.Resolve<StructureRepository>().RepairAndCompactDatabase(waitForExit);

    /// <summary>
    /// The subtype overload requires a transaction flag, while this one defaults it to false.
    /// </summary>
    public int GetNoNodesByType(StructureEnums.NodeTypes nodeType, bool transaction = false)
    {
        return Locator.Resolve<StructureRepository>().GetNoNodesByType(nodeType, transaction);
    }
    
    public int GetNoNodesByType(StructureEnums.NodeTypes nodeType, StructureEnums.NodeSubTypes nodeSubType, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetNoNodesByType(nodeType, nodeSubType, transaction);
    }

    /// <summary>
    /// The table name is passed on as a raw string.
    /// </summary>
    public int GetNoEntries(string tableName, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetNoEntries(tableName, transaction);
    }

    /// <summary>
    /// Takes no transaction flag, only removeLinks.
    /// </summary>
    public bool DeleteGroup(int nodeID, bool removeLinks)
    {
        return Locator.Resolve<GroupRepository>().DeleteGroup(nodeID, removeLinks);
    }

    public void DeleteFile(int fileNameID, bool withTopLinks, bool transaction)
    {
        Locator.Resolve<FileRepository>().DeleteFile(fileNameID, withTopLinks, transaction);
    }

    public void DeleteSubNodes(int parentID, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteSubNodes(parentID, transaction);
    }

    /// <summary>
    /// Removes links in which the node is the child. DeleteSubNodeLinks below takes the parent
    /// instead.
    /// </summary>
    public void DeleteNodeLinks(int childID, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteNodeLinks(childID, transaction);

    }

    /// <summary>
    /// parentIds lists the links to keep.
    /// </summary>
    public void DeleteNodeLinksExceptFor(int childID, List<int> parentIds, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteNodeLinksExceptFor(childID, parentIds, transaction);
    }

    public void DeleteSubNodeLinks(int parentID, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteSubNodeLinks(parentID, transaction);

    }

    /// <summary>
    /// Unlike most methods here, transaction defaults to true when omitted.
    /// </summary>
    public bool DeleteLamp(int nodeID, bool removeLinks, bool transaction = true)
    {
        return Locator.Resolve<LampRepository>().DeleteLamp(nodeID, removeLinks, transaction);
    }

    /// <summary>
    /// The two overloads call the repository overloads of matching shape, so the one without a flag
    /// is not the same as passing false.
    /// </summary>
    public bool UndeleteLamp(int nodeID)
    {
        return Locator.Resolve<LampRepository>().UndeleteLamp(nodeID);
    }

    public bool UndeleteLamp(int nodeID, bool transaction)
    {
        return Locator.Resolve<LampRepository>().UndeleteLamp(nodeID, transaction);
    }
    
    /// <summary>
    /// The delete methods in this group take lists of IDs. An empty list is passed on unchanged.
    /// </summary>
    public void DeleteInformation(List<int> infoIDs, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteInformation(infoIDs, transaction);
    }

    public void DeleteLampMF(List<int> lampMFIDs, bool transaction)
    {
        Locator.Resolve<LampRepository>().DeleteLampMF(lampMFIDs, transaction);
    }

    /// <summary>
    /// Returns IList&lt;LampGeometry&gt;. useTransaction defaults to false.
    /// </summary>
    public IList<LampGeometry> GetEquipmentLamps(int equipmentId, bool useTransaction = false) => 
        Locator.Resolve<LampRepository>().GetEquipmentLamps(equipmentId, useTransaction);

    public void DeleteGeometryHeightLEO(List<int> geoHeightLEOIDs, bool transaction)
    {
        Locator.Resolve<GeometryRepository>().DeleteGeometryHeightLEO(geoHeightLEOIDs, transaction);
    }

    public void DeleteLangDepInformation(List<int> infoIDs, bool transaction)
    {
        Locator.Resolve<StructureRepository>().DeleteLangDepInformation(infoIDs, transaction);
    }

    /// <summary>
    /// Resolves the PhotometricData File of a 'DialLightLamp'  
    /// </summary>
    public File GetLampPhotometry(int lampNodeID, int langID, bool transaction) => Locator.Resolve<LampRepository>().GetLampPhotometry(lampNodeID, langID, transaction);


    /// <summary>
    /// The overload with typeName is picked when the extra string is given. Otherwise the link is
    /// checked by IDs and tables only.
    /// </summary>
    public bool CheckLinkInDB(int parentID, StructureEnums.TableNames parentTable, int childID, StructureEnums.TableNames childTable, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckLinkInDb(parentID, parentTable, childID, childTable, transaction);
    }

    public bool CheckLinkInDB(int parentID, StructureEnums.TableNames parentTable, int childID, StructureEnums.TableNames childTable, string typeName, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckLinkInDb(parentID, parentTable, childID, childTable, typeName, transaction);
    }

    public LampDataObj GetLampData(int nodeID, bool transaction) => Locator.Resolve<LampRepository>().GetLampData(nodeID, transaction);

    public GeometryModification GetGeometryModification(int geometryModID , bool transaction) =>
        Locator.Resolve<GeometryRepository>().GetGeometryModification(geometryModID, transaction);


    public Template GetTemplate(int nodeID, bool transaction)
    {
        return Locator.Resolve<TemplateRepository>().GetTemplate(nodeID, transaction);
    }

    public List<Template> GetTemplateList(int nodeSubType, bool transaction)
    {
        return Locator.Resolve<TemplateRepository>().GetTemplateList(nodeSubType, transaction);
    }

    public Mounting GetMounting(int nodeID, int langID, bool transaction) => Locator.Resolve<MountingRepository>().GetMounting(nodeID, langID, transaction);

    /// <summary>
    /// The two-argument form calls the repository's two-argument overload. It does not fill in
    /// defaults for the four-argument form below.
    /// </summary>
    public Article GetIncompleteLuminaire(int nodeID, int langID)
    {
        return Locator.Resolve<ArticleRepository>().GetIncompleteLuminaire(nodeID, langID);
    }

    public Article GetIncompleteLuminaire(int nodeID, int langID, bool includeRegions, bool useTransaction)
    {
        return Locator.Resolve<ArticleRepository>().GetIncompleteLuminaire(nodeID, langID, includeRegions, useTransaction);
    }

    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public Article GetLuminaireWithoutRegions(int nodeID, int langID)
    {
        // Identical to the two-argument GetLuminaireUsingFileCache except that it passes false
        // instead of true as the repository's third argument.
        Article retVal = Locator.Resolve<ArticleRepository>().GetLuminaireUsingFileCache(nodeID, langID, false);
        // User properties are added only when the static ULDEngine.WriteUserDefinedProperties is
        // set. Otherwise the article is returned as the repository built it.
        if (ULDEngine.WriteUserDefinedProperties)
        {
            // Changes the returned article in place before it reaches the caller.
            UserPropertyProvider.SetUserProperties(retVal);
        }
        return retVal;
    }

    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public Article GetLuminaireUsingFileCache(int nodeID, int langID = 0)
    {
        // langID defaults to 0. The repository's third argument is true here.
        Article retVal = Locator.Resolve<ArticleRepository>().GetLuminaireUsingFileCache(nodeID, langID, true);
        if (ULDEngine.WriteUserDefinedProperties)
        {
            UserPropertyProvider.SetUserProperties(retVal);
        }
        return retVal;
    }

    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public Article GetLuminaireUsingFileCache(int nodeID, int langID, bool includeRegions, bool useTransaction)
    {
        // The only variant that passes a transaction flag to both the repository and
        // SetUserProperties, keeping both steps on the same choice.
        Article retVal = Locator.Resolve<ArticleRepository>().GetLuminaireUsingFileCache(nodeID, langID, includeRegions, useTransaction);
        if (ULDEngine.WriteUserDefinedProperties)
        {
            UserPropertyProvider.SetUserProperties(retVal, useTransaction);
        }
        return retVal;
    }

    [Obsolete("Please don't use this override anymore, it's redundant")]
    public Article GetLuminaireUsingFileCache(int nodeID, int langID, bool writeAccessoryInfoToUserProperties)
    {
        Article retVal = Locator.Resolve<ArticleRepository>().GetLuminaireUsingFileCache(nodeID, langID, true);
        if (ULDEngine.WriteUserDefinedProperties)
        {
            UserPropertyProvider.SetUserProperties(retVal);
        }
        return retVal;
    }

    /// <summary>
    /// Returns a list of all Article Ids containing one of the given LangDepInfo Ids.
    /// </summary>
    /// <param name="langDepInfoIds">List of LangDepInfo Ids as basis for query. Empty list will return empty result. Do not send null list!</param>
    /// <param name="transaction">Use transaction.</param>
    /// <returns>List with matching Article Ids, or empty list.</returns>
    public IEnumerable<int> GetArticleIdsByLangDepInfoIds(IEnumerable<int> langDepInfoIds, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetArticleIdsByLangDepInfoIds(langDepInfoIds, transaction);
    }

    /// <summary>
    /// Takes only a node ID and no language or transaction flag.
    /// </summary>
    public Article GetLdcInformation(int nodeID)
    {
        return Locator.Resolve<ArticleRepository>().GetLdcInformation(nodeID);
    }

    [Obsolete("Use GetLuminaireUsingFileCache for improved performance")]
    public Article GetSimpleLuminaire(int nodeID, int langID)
    {
        return Locator.Resolve<ArticleRepository>().GetSimpleLuminaire(nodeID, langID);
    }

    /// <summary>
    /// Goes through its own repository method. The user-property step used by the GetLuminaire…
    /// methods above is not applied here.
    /// </summary>
    public Article GetUldReadyLuminaire(int nodeID, int langID)
    {
        return Locator.Resolve<ArticleRepository>().GetUldReadyLuminaire(nodeID, langID);
    }

    public MountingOptional GetMountingOptionals(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().GetMountingOptionals(nodeID, langID, transaction);
    }

    public List<Geometry> GetGeometryList(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetGeometryList(nodeID, langID, transaction);
    }

    public List<Channel> GetChannelList(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<ModuleRepository>().GetChannelList(nodeID, langID, transaction);
    }

    public List<GeometryCombi> GetGeometryCombiList(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetGeometryCombiList(nodeID, langID, transaction);
    }

    public List<GeometryCombiOptional> GetGeometryCombiOptionalList(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetGeometryCombiOptionalList(nodeID, langID, transaction);
    }

    public List<GeometryOptional> GetGeometryOptionalList(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetGeometryOptionalList(nodeID, langID, transaction);
    }

    /// <summary>
    /// Expression-bodied like several neighbours. It returns the repository's string unchanged.
    /// </summary>
    public string GetPartName(int nodeID, bool transaction) => Locator.Resolve<GeometryRepository>().GetPartName(nodeID, transaction);

    public GeometryCombiOptional GetGeometryCombiOptional(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetGeometryCombiOptional(nodeID, langID, transaction);
    }

    public GeometryOptional GetGeometryOptional(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetGeometryOptional(nodeID, langID, transaction);
    }

    public GeometryCombi GetGeometryCombi(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetGeometryCombi(nodeID, langID, transaction);
    }

    [Obsolete("Use GetLampUsingFileCache for improved performance")]
    public LampGeometry GetLamp(int nodeID, int langID, bool transaction) => Locator.Resolve<LampRepository>().GetLamp(nodeID, langID, transaction);

    /// <summary>
    /// langID defaults to 0 and transaction to false. The obsolete GetLamp requires both.
    /// </summary>
    public LampGeometry GetLampUsingFileCache(int nodeID, int langID = 0, bool transaction = false) => Locator.Resolve<LampRepository>().GetLampUsingFileCache(nodeID, langID, transaction);

    public LampGeometry GetLampWithoutGroups(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<LampRepository>().GetLampWithoutGroups(nodeID, langID, transaction);
    }

    /// <summary>
    /// Takes no transaction flag.
    /// </summary>
    public bool IsDeletedLamp(int nodeId)
    {
        return Locator.Resolve<LampRepository>().IsDeletedLamp(nodeId);
    }

    public Equipment GetEquipmentGeometry(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetEquipmentGeometry(nodeID, langID, transaction);
    }

    public Geometry GetLuminaireCase(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetLuminaireCase(nodeID, langID, transaction);
    }

    public Geometry GetGeometry(int nodeID, int langID, bool transaction) => Locator.Resolve<GeometryRepository>().GetGeometry(nodeID, langID, transaction);

    
    public PhotometricGeometry GetPhotometricGeometry(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GeometryRepository>().GetPhotometricGeometry(nodeID, langID, transaction);
    }

    /// <summary>
    /// Returns nothing. Any result reaches the caller only through changes the repository makes to
    /// the passed Geometry object.
    /// </summary>
    public void GetGeometryModificationList(Geometry geo, bool transaction)
    {
        Locator.Resolve<GeometryRepository>().GetGeometryModificationList(geo, transaction);
    }

  
    public List<LampMF> GetLampMFList(int parentID, bool transaction)
    {
        return Locator.Resolve<LampRepository>().GetLampMFList(parentID, transaction);
    }

    public PhotometryData GetPhotoData(int nodeID, bool transaction)
    {
        return Locator.Resolve<LampRepository>().GetPhotoData(nodeID, transaction);
    }

    public GeometryData GetGeometryData(int nodeID, bool transaction) => Locator.Resolve<GeometryRepository>().GetGeometryData(nodeID, transaction);

    public LampMF GetLampMF(int lampMFID, bool transaction)
    {
        return Locator.Resolve<LampRepository>().GetLampMF(lampMFID, transaction);
    }

    /// <summary>
    /// The …WithSortNo variants return NumberedObject lists. The plain variants return the typed
    /// objects.
    /// </summary>
    public List<NumberedObject> GetInformationListWithSortNo(int nodeID, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetInformationListWithSortNo(nodeID, transaction);
    }

    public List<Information> GetInformationList(int nodeID, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetInformationList(nodeID, transaction);
    }
  
    public List<NumberedObject> GetLanguageDependentInformationListWithSortNo(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetLanguageDependentInformationListWithSortNo(nodeID, langID, transaction);
    }

    /// <summary>
    /// transaction defaults to false.
    /// </summary>
    public LanguageDependentInformation GetLanguageDependentInformation(int ldiID, int langID, bool transaction = false)
    {
        return Locator.Resolve<StructureRepository>().GetLanguageDependentInformation(ldiID, langID, transaction);
    }

    /// <summary>
    /// hierarchyType is a NodeSubTypes value that selects which kind of hierarchy is saved.
    /// GetHierarchyByLangID takes the same selector.
    /// </summary>
    public int SaveHierarchy(Hierarchy hierarchy, StructureEnums.NodeSubTypes hierarchyType, bool transaction)
    {
        return Locator.Resolve<HierarchyRepository>().SaveHierarchy(hierarchy, hierarchyType, transaction);
    }

    public Hierarchy GetHierarchyByLangID(int langID, StructureEnums.NodeSubTypes hierarchyType, bool transaction)
    {
        return Locator.Resolve<HierarchyRepository>().GetHierarchyByLangID(langID, hierarchyType, transaction);
    }

    public void DeleteAccessoryCombination(int articleNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction)
    {
        // Defaults to Luminaire.
        DeleteAccessoryCombination(StructureEnums.AccessoryProductType.Luminaire, articleNodeId, combiId, deleteCombination, deleteModifications, transaction);
    }

    public void DeleteAccessoryCombination(StructureEnums.AccessoryProductType apt, int articleNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction)
    {
        // Dispatches on product type. An unknown type falls through both branches and the method
        // returns without deleting anything or throwing.
        if (apt == StructureEnums.AccessoryProductType.Luminaire)
        {
            Locator.Resolve<AccessoryRepository>().DeleteLuminaireAccessoryCombination(articleNodeId, combiId, deleteCombination, deleteModifications, transaction);
        }
        else if (apt == StructureEnums.AccessoryProductType.Lamp)
        {
            Locator.Resolve<AccessoryRepository>().DeleteLampAccessoryCombination(articleNodeId, combiId, deleteCombination, deleteModifications, transaction);
        }
    }

    /// <summary>
    /// Deletes the combination itself by ID, without an article or product type.
    /// </summary>
    public void DeleteAccessoryCombination(int combiId, bool transaction)
    {
        Locator.Resolve<AccessoryRepository>().DeleteAccessoryCombination(combiId, transaction);
    }
    
    public void DeleteHierarchy(int hierarchyNodeID, bool transaction)
    {
        Locator.Resolve<HierarchyRepository>().DeleteHierarchy(hierarchyNodeID, transaction);
    }

    /// <summary>
    /// Takes a list of item IDs. DeleteHierarchy takes the hierarchy node.
    /// </summary>
    public void DeleteHierarchyItemsByID(List<int> hierarchyItemIDs, bool transaction)
    {
        Locator.Resolve<HierarchyRepository>().DeleteHierarchyItemsByID(hierarchyItemIDs, transaction);
    }

    public Hierarchy GetHierarchy(int hierarchyNodeID, bool transaction)
    {
        return Locator.Resolve<HierarchyRepository>().GetHierarchy(hierarchyNodeID, transaction);
    }

    public List<LanguageDependentInformation> GetLanguageDependentInformationList(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetLanguageDependentInformationList(nodeID, langID, transaction);
    }

    /// <summary>
    /// transaction defaults to false.
    /// </summary>
    public List<LanguageDependentInformation> GetLampTypeList(int langID, bool transaction = false)
    {
        return Locator.Resolve<LampRepository>().GetLampTypeList(langID, transaction);
    }

    public List<Item> GetMountingTypeList(int langID, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().GetMountingTypeList(langID, transaction);
    }

    public DataTable GetUserDefinedMountingTypes(int langID, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().GetUserDefinedMountingTypes(langID, transaction);
    }

    /// <summary>
    /// dialDefined defaults to 1, langID to 0 and transaction to false, so only the mounting type
    /// ID is required.
    /// </summary>
    public LanguageDependentInformation GetMountingTypeLanguageDependentInfo(int mountingTypeID, int dialDefined = 1, int langID = 0, bool transaction = false)
    {
        return Locator.Resolve<MountingRepository>().GetMountingTypeLanguageDependentInfo(mountingTypeID, dialDefined, langID, transaction);
    }

    public void DeleteMountingTypeMappingEntry(int mountingTypeID, int dialDefined, bool transaction)
    {
        Locator.Resolve<MountingRepository>().DeleteMountingTypeMappingEntry(mountingTypeID, dialDefined, transaction);
    }

    public void DeleteUserDefinedMountingType(int mountingTypeID, bool transaction)
    {
        Locator.Resolve<MountingRepository>().DeleteUserDefinedMountingType(mountingTypeID, transaction);
    }

    public bool UpdateSpectrum(Spectrum spec, bool transaction)
    {
        return Locator.Resolve<SpectrumRepository>().UpdateSpectrum(spec, transaction);
    }

    /// <summary>
    /// Maps a user-defined mounting type to a ralneren mounting type ID under the given dialDefined
    /// value.
    /// </summary>
    public bool UpdateMountingTypeMapping(int userDefinedMountingTypeID, int ralnerenMountingTypeID, int dialDefined, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().UpdateMountingTypeMapping(userDefinedMountingTypeID, ralnerenMountingTypeID, dialDefined, transaction);
    }

    public bool UpdateLanguageDependentInfo(LanguageDependentInformation langDepInfo, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().UpdateLanguageDependentInfo(langDepInfo, transaction);
    }

    public DataTable GetGroupTable(int groupID, int langID, bool transaction)
    {
        return Locator.Resolve<GroupRepository>().GetGroupTable(groupID, langID, transaction);
    }

    public List<Group> GetNodeGroupList(int nodeID, int langID, bool transaction)
    {
        return Locator.Resolve<GroupRepository>().GetNodeGroupList(nodeID, langID, transaction);
    }

    /// <summary>
    /// Obsolete in favour of GetGroupListUsingFileCache, which takes the same arguments.
    /// </summary>
    [Obsolete("Use GetGroupListUsingFileCache for improved performance")]
    public List<Group> GetGroupList(int groupSubTypeID, int langID, bool transaction) => Locator.Resolve<GroupRepository>().GetGroupList(groupSubTypeID, langID, transaction);

    public List<Group> GetIncompleteGroupList(int groupSubTypeID, int langID, bool transaction) => Locator.Resolve<GroupRepository>().GetIncompleteGroupList(groupSubTypeID, langID, transaction);

    public List<Group> GetGroupListUsingFileCache (int groupSubTypeID, int langID, bool transaction) => Locator.Resolve<GroupRepository>().GetGroupListUsingFileCache(groupSubTypeID, langID, transaction);

    [Obsolete("Use GetGroupUsingFileCache for improved performance")]
    public Group GetGroup(int groupNodeID, int langID, bool transaction) => Locator.Resolve<GroupRepository>().GetGroup(groupNodeID, langID, transaction);

    public Group GetGroupUsingFileCache(int groupNodeID, int langID, bool transaction) => Locator.Resolve<GroupRepository>().GetGroupUsingFileCache(groupNodeID, langID, transaction);

    public List<Item> GetRalnerenMountingTypeList(int langID, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().GetRalnerenMountingTypeList(langID, transaction);
    }

    /// <summary>
    /// Converts a mounting type plus dialDefined into a ralneren ID. GetRalnerenMountingTypeIDs
    /// below goes from a GUI shape instead.
    /// </summary>
    public int GetRalnerenMountingTypeID(int mountingTypeID, int dialDefined, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().GetRalnerenMountingTypeID(mountingTypeID, dialDefined, transaction);
    }

    public List <int> GetRalnerenMountingTypeIDs(int guiShapeID, bool transaction)
    {
        return Locator.Resolve<MountingRepository>().GetRalnerenMountingTypeIDs(guiShapeID, transaction);
    }

    public int GetGUIShapeID(int dxShape3DID, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetGUIShapeID(dxShape3DID, transaction);
    }

    /// <summary>
    /// Returns a System.Drawing.Image, which is IDisposable. The caller owns it and should dispose
    /// it.
    /// </summary>
    public System.Drawing.Image GetPicture(int fileContentID, bool transaction) => Locator.Resolve<FileRepository>().GetPicture(fileContentID, transaction);

    public System.Drawing.Image GetLuminairePicture(int pictureID, bool transaction) => Locator.Resolve<ArticleRepository>().GetLuminairePicture(pictureID, transaction);

    [Obsolete("Use GetFileContentUsingFileCache for improved performance.")]
    public byte[] GetPictureBinaryContent(int fileContentID, bool transaction) => Locator.Resolve<FileRepository>().GetFileContent(fileContentID, transaction);

    /// <summary>
    /// Obsolete in favour of GetFileContentUsingFileCache. GetPictureBinaryContent forwards to this
    /// same repository method.
    /// </summary>
    [Obsolete("Use GetFileContentUsingFileCache for improved performance")]
    public byte[] GetFileContent(int fileContentID, bool transaction) => Locator.Resolve<FileRepository>().GetFileContent(fileContentID, transaction);

    public string GetMountingTypeName(int mountingType, int dialDefined, int langID, bool transaction) => Locator.Resolve<MountingRepository>().GetMountingTypeName(mountingType, dialDefined, langID, transaction);

    public List<Item> GetPictureList(bool transaction) => Locator.Resolve<FileRepository>().GetPictureList(transaction);

    public List<Item> GetFileItemList(StructureEnums.FileCategories fileCategory, bool transaction)
    {
        return Locator.Resolve<FileRepository>().GetFileItemList(fileCategory, transaction);
    }
    
    /// <summary>
    /// Writes the given bytes for an existing file ID as its reduced image.
    /// </summary>
    public void SaveReducedImageFileContent(int fileId, byte[] binaryContent, bool transaction)
    {
        Locator.Resolve<FileRepository>().SaveReducedImageFileContent(fileId, binaryContent, transaction);
    }

    public int SaveManufacturerInformation(ManufacturerInfo manufInfo, bool transaction) => Locator.Resolve<ManufacturerInfoRepository>().SaveManufacturerInformation(manufInfo, transaction);

    public ManufacturerInfo GetManufacturerInformation(int manufInfoNodeID, bool transaction) => Locator.Resolve<ManufacturerInfoRepository>().GetManufacturerInformation(manufInfoNodeID, transaction);

    public List<ManufacturerInfo> GetManufacturerInfoList(bool transaction) => Locator.Resolve<ManufacturerInfoRepository>().GetManufacturerInfoList(transaction);

    /// <summary>
    /// Takes no arguments and reads the name through ArticleRepository.
    /// </summary>
    [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
    public string GetManufacturerName() => Locator.Resolve<ArticleRepository>().GetManufacturerName();

    public List<int> GetLuminaireIDsByGroupNode(int groupNodeID, bool transaction)
    {
        return Locator.Resolve<ArticleRepository>().GetLuminaireIDsByGroupNode(groupNodeID, transaction);
    }

    /// <summary>
    /// This overload of GetMountingTypeList is backed by GetMountingTypesByRalnerenID, and
    /// GetMountingTypeListExtended by GetAllMountingTypes.
    /// </summary>
    public List<Item> GetMountingTypeList(int langID, List<int> ralnerenMountingTypes, bool transaction) => Locator.Resolve<MountingRepository>().GetMountingTypesByRalnerenID(langID, ralnerenMountingTypes, transaction);

    public List<Item> GetMountingTypeListExtended(int langID, bool transaction) => Locator.Resolve<MountingRepository>().GetAllMountingTypes(langID, transaction);
        

    public bool SaveNewMountingType(string mountingTypeName, int ralnerenMountingType, int dialDefined, int langID, bool transaction) => Locator.Resolve<MountingRepository>().SaveNewMountingType(mountingTypeName, ralnerenMountingType, dialDefined, langID, transaction);

    public string GetShape3DName(int shapeID, int langID, bool transaction) => Locator.Resolve<GeometryRepository>().GetShape3DName(shapeID, langID, transaction);

    public List<Item> GetShapeList(int langID, bool transaction) => Locator.Resolve<GeometryRepository>().GetShapeList(langID, transaction);

    // Create and save links in database
    public void CreateLink(int parentId, StructureEnums.TableNames parentTable, int childId, StructureEnums.TableNames childTable, int sortNo)
    {
        Locator.Resolve<StructureRepository>().CreateLink(parentId, parentTable, childId, childTable, sortNo);
    }

    public void CreateLink(int parentId, StructureEnums.TableNames parentTable, int childId, StructureEnums.TableNames childTable)
    {
        Locator.Resolve<StructureRepository>().CreateLink(parentId, parentTable, childId, childTable);
    }

    public void CreateLink(int parentId, StructureEnums.TableNames parentTable, int childId, StructureEnums.TableNames childTable, string typeName)
    {
        Locator.Resolve<StructureRepository>().CreateLink(parentId, parentTable, childId, childTable, typeName);
    }

    /// <summary>
    /// Takes no sortNo, typeName or transaction flag.
    /// </summary>
    public void CreateLinkIfNotExists(int parentId, StructureEnums.TableNames parentTable, int childId, StructureEnums.TableNames childTable)
    {
        Locator.Resolve<StructureRepository>().CreateLinkIfNotExists(parentId, parentTable, childId, childTable);
    }

    /// <summary>
    /// The list form takes parallel parent and child ID lists with one child table, and requires a
    /// transaction flag.
    /// </summary>
    public void CreateLinks(List<int> parentIDs, List<int> childIDs, StructureEnums.TableNames childTableName, bool transaction)
    {
        Locator.Resolve<StructureRepository>().CreateLinks(parentIDs, childIDs, childTableName, transaction);
    }

    public void CreateLink(int parentId, StructureEnums.TableNames parentTable, int childId, StructureEnums.TableNames childTable, int sortNo, bool transaction)
    {
        Locator.Resolve<StructureRepository>().CreateLink(parentId, parentTable, childId, childTable, sortNo, transaction);
    }

    public void CreateLink(int parentId, StructureEnums.TableNames parentTable, int childId, StructureEnums.TableNames childTable, int sortNo, string typeName)
    {
        Locator.Resolve<StructureRepository>().CreateLink(parentId, parentTable, childId, childTable, sortNo, typeName);
    }

    public void CreateLink(int parentId, StructureEnums.TableNames parentTable, int childId, StructureEnums.TableNames childTable, int sortNo, string typeName, bool transaction)
    {
        Locator.Resolve<StructureRepository>().CreateLink(parentId, parentTable, childId, childTable, sortNo, typeName, transaction);
    }

    public string GetLampColor(int id, int langID, bool transaction) => Locator.Resolve<LampRepository>().GetLampColor(id, langID, transaction);
        
    public Dictionary<int,string> GetLampNumbers(int langId, bool transaction)
    {
        return Locator.Resolve<LampRepository>().GetLampNumbers(langId, transaction);
    }

    /// <summary>
    /// includeFakeLamps defaults to false. GetFakeLampList returns the other side.
    /// </summary>
    public DataTable GetLampList(int langID, bool transaction, bool includeFakeLamps = false)
    {
        return Locator.Resolve<LampRepository>().GetLampList(langID, transaction, includeFakeLamps);
    }

    public DataTable GetFakeLampList(int langID = 0, bool transaction = false)
    {
        return Locator.Resolve<LampRepository>().GetFakeLampList(langID, transaction);
    }

    public DataTable GetModuleList(int langID, List<int> nodeIds, bool transaction)
    {
        return Locator.Resolve<ModuleRepository>().GetModuleList(langID, nodeIds, transaction);
    }

    public DataTable GetModuleList(int langID, bool transaction)
    {
        return Locator.Resolve<ModuleRepository>().GetModuleList(langID, transaction);
    }

    public DataTable GetAbsoluteModules(int langID, bool transaction)
    {
        return Locator.Resolve<ModuleRepository>().GetAbsoluteModules(langID, transaction);
    }

    public DataTable GetRelativeModules(int langID, bool transaction)
    {
        return Locator.Resolve<ModuleRepository>().GetRelativeModules(langID, transaction);
    }

    public int GetUsedCountOfAccessory(int accessoryNodeId, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetUsedCountOfAccessory(accessoryNodeId, transaction);
    }

    public List<int> GetArticlesToAccessory(int accessoryNodeId, bool transaction) => Locator.Resolve<AccessoryRepository>().GetArticlesToAccessory(accessoryNodeId, transaction);

    public DataTable GetAccessoryList(int langID, bool transaction) => Locator.Resolve<AccessoryRepository>().GetAccessoryList(langID, transaction);

    public DataTable GetLampAccessoryList(int langID, bool transaction) => Locator.Resolve<AccessoryRepository>().GetLampAccessoryList(langID, transaction);

    public DataTable GetFilterList(int langID, bool transaction) => Locator.Resolve<FilterRepository>().GetFilterList(langID, transaction);

    public DataTable GetDeletedFilterList(int langID, bool transaction)
    {
        return Locator.Resolve<FilterRepository>().GetDeletedFilterList(langID, transaction);
    }

    public DataTable GetDeletedAccessoriesList(int langID, bool transaction)
    {
        return Locator.Resolve<AccessoryRepository>().GetDeletedAccessoriesList(langID, transaction);
    }

    public DataTable GetDeletedModuleList(int langID, bool transaction)
    {
        return Locator.Resolve<ModuleRepository>().GetDeletedModuleList(langID, transaction);
    }

    /// <summary>
    /// Fixes includeFakeLamps to false and calls the four-argument overload.
    /// </summary>
    public DataTable GetLampList(int langID, List<int> lampNodeIDs, bool transaction)
    {
        return GetLampList(langID,lampNodeIDs, transaction, false);
    }

    public DataTable GetLampList(int langID, List<int> lampNodeIDs, bool transaction, bool includeFakeLamps)
    {
        return Locator.Resolve<LampRepository>().GetLampList(langID, lampNodeIDs, transaction, includeFakeLamps);
    }

    /// <summary>
    /// Returns the deleted flag for one node. AssertNodeInDB reports it as the NodeMarkedDeleted
    /// bit among other checks.
    /// </summary>
    public bool IsNodeMarkedDeleted(int nodeId, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().IsNodeMarkedDeleted(nodeId, transaction);
    }

    public DataTable GetDeletedLampList(int langID, bool transaction)
    {
        return Locator.Resolve<LampRepository>().GetDeletedLampList(langID, transaction);
    }

    /// <summary>
    /// Stores a property/value pair as raw strings. GetDatabaseStatus reads it back by property
    /// name.
    /// </summary>
    public void SetDataBaseStatus(string property, string value, bool transaction)
    {
        Locator.Resolve<DatabaseRepository>().SetDataBaseStatus(property, value, transaction);
    }

    public string GetDatabaseStatus(string property, bool transaction) => Locator.Resolve<DatabaseRepository>().GetDatabaseStatus(property, transaction);

    public List<int> SearchLampNodes(int NodeID, bool transaction)
    {
        return Locator.Resolve<LampRepository>().SearchLampNodes(NodeID, transaction);
    }

    public List<int> SearchModuleNodes(int NodeID, bool transaction)
    {
        return Locator.Resolve<ModuleRepository>().SearchModuleNodes(NodeID, transaction);
    }

    /// <summary>
    /// IsLampUsed returns a bool. LampUsedInProducts and LampUsedInModules return the node IDs that
    /// use the lamp, optionally limited to the given top nodes.
    /// </summary>
    public bool IsLampUsed(int lampNodeID, bool transaction) => Locator.Resolve<LampRepository>().IsLampUsed(lampNodeID, transaction);

    public List<int> LampUsedInProducts(int lampNodeID, bool transaction) => Locator.Resolve<LampRepository>().LampUsedInProducts(lampNodeID, transaction);

    public List<int> LampUsedInProducts(IList<Node> topNodes, int lampNodeID, bool transaction) => Locator.Resolve<LampRepository>().LampUsedInProducts(topNodes, lampNodeID, transaction);

    public List<int> GetGroupsUsedInHierarchies(bool transaction) => Locator.Resolve<HierarchyRepository>().GetGroupsUsedInHierarchies(transaction);

    public List<int> LampUsedInModules(int lampNodeID, bool transaction) => Locator.Resolve<LampRepository>().LampUsedInModules(lampNodeID, transaction);

    public List<int> LampUsedInModules(IList<Node> topNodes, int lampNodeID, bool transaction) => Locator.Resolve<LampRepository>().LampUsedInModules(topNodes, lampNodeID, transaction);

    /// <summary>
    /// The one-ID form looks up by node. The two-ID form adds a table ID to look up a record in
    /// another table.
    /// </summary>
    public List<Node> GetTopNodes(int nodeId, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetTopNodes(nodeId, transaction);
    }

    public List<Node> GetTopNodes(int id, int tableId, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetTopNodes(id, tableId, transaction);
    }

    public List<Node> GetSubNodes(int parentNodeId, bool transaction = false)
    {
        return Locator.Resolve<StructureRepository>().GetSubNodes(parentNodeId, transaction);
    }

    public List<Node> GetSubNodes(int parentNodeId, int nodeType, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetSubNodes(parentNodeId, nodeType, transaction);
    }

    public List<Node> GetSubNodes(int parentNodeId, int nodeType, int nodeSubType, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetSubNodes(parentNodeId, nodeType, nodeSubType, transaction);
    }

    /// <summary>
    /// Calls the four-argument overload with -1 for both node type and subtype. The repository
    /// decides what -1 selects.
    /// </summary>
    public List<Node> GetParentNodes(int childNodeId, bool transaction = false)
    {
        return GetParentNodes(childNodeId, -1, -1, transaction);
    }

    /// <summary>
    /// Passes -1 for the subtype only.
    /// </summary>
    public List<Node> GetParentNodes(int childNodeId, int nodeType, bool transaction)
    {
        return GetParentNodes(childNodeId, nodeType, -1, transaction);
    }

    /// <summary>
    /// The enum overloads cast to int and reach the same four-argument method.
    /// </summary>
    public List<Node> GetParentNodes(int childNodeId, StructureEnums.NodeTypes nodeType, bool transaction)
    {
        return GetParentNodes(childNodeId, (int) nodeType, transaction);
    }

    public List<Node> GetParentNodes(int childNodeId, StructureEnums.NodeTypes nodeType, StructureEnums.NodeSubTypes nodeSubType, bool transaction)
    {
        return GetParentNodes(childNodeId, (int) nodeType, (int) nodeSubType, transaction);
    }

    /// <summary>
    /// The one overload that reaches the repository. Every GetParentNodes variant ends here.
    /// </summary>
    public List<Node> GetParentNodes(int childNodeId, int nodeType, int nodeSubType, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetParentNodes(childNodeId, nodeType, nodeSubType, transaction);
    }

    /// <summary>
    /// Casts both enums to int and uses the int overload.
    /// </summary>
    public List<Node> GetNodeListByType(StructureEnums.NodeTypes nodeType, StructureEnums.NodeSubTypes nodeSubType, bool transaction)
    {
        return GetNodeListByType((int) nodeType, (int) nodeSubType, transaction);
    }

    public List < Node> GetNodeListByType(int nodeType, int nodeSubType, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetNodeListByType(nodeType, nodeSubType, transaction);
    }

    /// <summary>
    /// Looks a node up by its update GUID string. CreateUpdateGuid and CheckAndCorrectUpdateGUIDs
    /// manage those values.
    /// </summary>
    public Node GetNodeByUpdateGUID(string UpdateGUID, bool transaction) => Locator.Resolve<StructureRepository>().GetNodeByUpdateGUID(UpdateGUID, transaction);

    /// <summary>
    /// Returns the found flag as bool and the category through the out parameter, which the
    /// repository sets.
    /// </summary>
    public bool GetSearchCriterion(string criterionName, string criterionValue, int langId, bool transaction, out DesignCategory category)
    {
        return Locator.Resolve<DesignCategoryRepository>().GetSearchCriterion(criterionName, criterionValue, langId, transaction, out category);
    }

    /// <summary>
    /// Runs SQL directly on the DBI and does not touch the caches this class holds. After writes
    /// made this way, ClearCache drops the object, article and file caches. Parameters default to
    /// null and transaction to false.
    /// </summary>
    public DataTable ExecuteDBQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = null, bool transaction = false)
    {
        return _dbi.ExecuteDBQuery(sqlQuery, parameters, transaction);
    }

    /// <summary>
    /// Returns the int from DBI's non-query call.
    /// </summary>
    public int ExecuteDBNonQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = null, bool transaction = false)
    {
        return _dbi.ExecuteDBNonQuery(sqlQuery, parameters, transaction);
    }

    /// <summary>
    /// The two unassigned queries differ in whether they consider all hierarchy items or only
    /// top-level ones.
    /// </summary>
    public List<int> GetUnassignedHierarchyItems(bool transaction)
    {
        return Locator.Resolve<HierarchyRepository>().GetUnassignedHierarchyItems(transaction);
    }

    public List<int> GetUnassignedTopHierarchyItems(bool transaction)
    {
        return Locator.Resolve<HierarchyRepository>().GetUnassignedTopHierarchyItems(transaction);
    }

    public List<int> GetHierarchyChildIds(int parentId, bool transaction)
    {
        return Locator.Resolve<HierarchyRepository>().GetHierarchyChildIds(parentId, transaction);
    }

    /// <summary>
    /// Each tuple holds a pair of IDs as returned by the repository.
    /// </summary>
    public IEnumerable<Tuple<int, int>> GetAbsoluteGeometryPhotometryIDs(bool transaction) => Locator.Resolve<GeometryRepository>().GetAbsoluteGeometryPhotometryIDs(transaction);

    /// <summary>
    /// Like SaveGroup, it takes a new-item flag. DeleteLUMsearchApplication mirrors DeleteGroup
    /// with a removeLinks flag.
    /// </summary>
    public int SaveLUMsearchApplication(LUMsearchApplication lumsearchApplication, bool newApplication, bool transaction) => Locator.Resolve<LumSearchRepository>().SaveLUMsearchApplication(lumsearchApplication, newApplication, transaction);

    public bool DeleteLUMsearchApplication(int nodeID, bool removeLinks) => Locator.Resolve<LumSearchRepository>().DeleteLUMsearchApplication(nodeID, removeLinks);

    public List<LUMsearchApplication> GetNodeLUMsearchApplicationList(int nodeID, int langID, bool transaction) => Locator.Resolve<LumSearchRepository>().GetNodeLUMsearchApplicationList(nodeID, langID, transaction);

    public LUMsearchApplication GetLUMseachApplication(int applicationNodeID, int langID, bool transaction) => Locator.Resolve<LumSearchRepository>().GetLUMseachApplication(applicationNodeID, langID, transaction);

    public List<LanguageDependentInformation> GetLUMseachApplicationsAsAssignmentList(int langID, bool transaction) => Locator.Resolve<LumSearchRepository>().GetLUMseachApplicationsAsAssignmentList(langID, transaction);

#region Database label, countries & regions

    public DatabaseLabel GetDatabaseLabel(bool transaction)
    {
        // Takes the first label the repository returns, or the default value (null for a class)
        // when there is none.
        return Locator.Resolve<DatabaseLabelRepository>().GetAll(transaction).FirstOrDefault();
    }

    public void SetDatabaseLabel(DatabaseLabel databaseLabel, bool transaction)
    {
        Locator.Resolve<DatabaseLabelRepository>().Upsert(databaseLabel, transaction);
    }

    public void DeleteDatabaseLabel(bool transaction)
    {
        Locator.Resolve<DatabaseLabelRepository>().Delete(transaction);
    }

    public List<Country> GetAllCountries(bool transaction = false)
    {
        // ToList materialises the sequence so the caller gets a List it can change.
        return Locator.Resolve<CountryRepository>().GetAll(transaction).ToList();
    }

    public Country GetCountriyById(int nodeId, bool transaction) => Locator.Resolve<CountryRepository>().GetById(nodeId, transaction);

    public void SaveCountry(Country country, bool transaction = false)
    {
        Locator.Resolve<CountryRepository>().Upsert(country, transaction);
    }

    /// <summary>
    /// The usage check and the delete are separate calls. If the country is used, the exception is
    /// thrown before anything is deleted.
    /// </summary>
    public void DeleteCountry(Country country, bool transaction)
    {
        if (IsCountryUsed(country, transaction))
        {
            throw new InvalidOperationException("Country is already used by at least one region. Please delete all regions containing this country first");
        }
        Locator.Resolve<CountryRepository>().Delete(country, transaction);
    }

    public bool IsCountryUsed(Country country, bool transaction)
    {
        // A country counts as used when it has at least one parent node of type Region with
        // subtype Default. Any() stops at the first match.
        return Locator.Resolve<StructureRepository>().GetParentNodes(country.ID, (int)StructureEnums.NodeTypes.Region, (int)StructureEnums.NodeSubTypes.Default, transaction).Any();
    }

    public List<Region> GetAllRegions(bool transaction)
    {
        // GetAllRegionsWithoutCountries below goes through a separate repository method.
        return Locator.Resolve<RegionRepository>().GetAll(transaction).ToList();
    }

    public List<Region> GetAllRegionsWithoutCountries(bool transaction)
    {
        return Locator.Resolve<RegionRepository>().GetAllWithoutCountries(transaction).ToList();
    }

    public List<Region> GetTemplateRegions(bool transaction = false)
    {
        return Locator.Resolve<RegionRepository>().GetTemplates(transaction).ToList();
    }

    public Region GetRegionById(int nodeId, bool transaction) => Locator.Resolve<RegionRepository>().GetById(nodeId, transaction);

    /// <summary>
    /// Gives callers the attribute repository through its interface, not a forwarding method.
    /// </summary>
    public IAttributeRepository GetAttributeRepository() => Locator.Resolve<AttributeRepository>();

    public void SaveRegion(Region region, bool transaction = false)
    {
        Locator.Resolve<RegionRepository>().Upsert(region, transaction);
    }

    /// <summary>
    /// Same guard as DeleteCountry. A region with an article parent throws, and nothing is deleted.
    /// </summary>
    public void DeleteRegion(Region region, bool transaction)
    {
        if (IsRegionUsed(region, transaction))
        {
            throw new InvalidOperationException("Region is already used by at least one article. Please delete all articles containing this region first");
        }
        Locator.Resolve<RegionRepository>().Delete(region, transaction);
    }

    /// <summary>
    /// Unlike DeleteRegion, this runs no usage check. It calls DeleteNodeLinksExceptFor with the
    /// region's ID and a list holding the integer value of NodeTypes.Catalogue.
    /// </summary>
    public void DeleteRegionAssignments(Region region, bool transaction)
    {
        DeleteNodeLinksExceptFor(region.ID, new List<int> { (int)StructureEnums.NodeTypes.Catalogue }, transaction);
    }

    public bool IsRegionUsed(Region region, bool transaction)
    {
        // A region counts as used when it has at least one parent node of type Article with
        // subtype Default.
        return Locator.Resolve<StructureRepository>().GetParentNodes(region.ID, (int)StructureEnums.NodeTypes.Article, (int)StructureEnums.NodeSubTypes.Default, transaction).Any();
    }

    public IEnumerable<int> GetAllRegionalizedArticleNodeIds(bool transaction)
    {
        return Locator.Resolve<StructureRepository>().GetAllRegionalizedArticleNodeIds(transaction);
    }

    public void CopyRegionsFromTemplate(bool transaction = false)
    {
        // Each call loads the templates again, so two calls save the template set twice.
        var templates = GetTemplateRegions(transaction);

        foreach (var template in templates)
        {
            // The objects returned by GetTemplateRegions are changed in place (NodeType,
            // LangDepInfos, ID) before each save.
            // The node type is forced to Region whatever the template held, before the save.
            template.NodeType = (int)StructureEnums.NodeTypes.Region;
            // Replaces each template entry with a new object that copies content, language and tag
            // data, but has ID -1 and the RegionName information type. A null LangDepInfos makes
            // Select throw ArgumentNullException before this template is saved.
            template.LangDepInfos = template.LangDepInfos.Select(x => new LanguageDependentInformation()
            {
                Content = x.Content,
                DialDefined = x.DialDefined,
                ID = -1,
                InformationTypeID = (int)StructureEnums.InformationType.RegionName,
                LangID = x.LangID,
                NumericContent = x.NumericContent,
                SaveTranslations = true,
                Tag = x.Tag,
                Translations = x.Translations,
                TypeName = x.TypeName
            }).ToList();
            // The region's ID is set to -1 as well, so neither the region nor its entries carry an
            // ID taken from the template.
            template.ID = -1;
            // Saves one region per template. A failure partway leaves the earlier ones saved
            // unless the caller wrapped the call in a transaction.
            SaveRegion(template, transaction);
        }
    }

    /// <summary>
    /// Returns the repository's int for the change.
    /// </summary>
    public int ChangeLanguageDependentInfo(int parentId, int currentLdiId, string newValue, int ldiInfoType, bool useTransaction)
    {
        return Locator.Resolve<StructureRepository>().ChangeLanguageDependentInfo(parentId, currentLdiId, newValue, ldiInfoType, useTransaction);
    }

#endregion


    public bool AreReducedImagesAvailable() => Locator.Resolve<StructureRepository>().AreReducedImagesAvailable();

    /// <summary>
    /// Returns NodeResult flags from the repository, which may combine several bits. checkDeleted
    /// and transaction default to false.
    /// </summary>
    public NodeResult AssertNodeInDB(int nodeID, int nodeType, int nodeSubType, bool checkDeleted = false, bool transaction = false)
    {
        return Locator.Resolve<StructureRepository>().AssertNodeInDB(nodeID, nodeType, nodeSubType, checkDeleted, transaction);
    }

    /// <summary>
    /// Calls the overload below with transaction false.
    /// </summary>
    public CheckInfo CheckUnusedNodes(BackgroundWorker worker)
    {
        return CheckUnusedNodes(worker, false);
    }

    /// <summary>
    /// The BackgroundWorker is passed on so the repository can use it during the check.
    /// </summary>
    public CheckInfo CheckUnusedNodes(BackgroundWorker worker, bool transaction)
    {
        return Locator.Resolve<StructureRepository>().CheckUnusedNodes(worker, transaction);
    }

    /// <summary>
    /// Takes the worker and its DoWorkEventArgs, the pair a BackgroundWorker DoWork handler
    /// receives.
    /// </summary>
    public CheckInfo CheckDBStructure(BackgroundWorker worker, DoWorkEventArgs e) => Locator.Resolve<DatabaseRepository>().CheckDBStructure(worker, e);

    public int ClearAllTablesInOldDB(bool transaction) => Locator.Resolve<DatabaseRepository>().ClearAllTablesInOldDB(transaction);
    

    #region Event Handler
    /// <summary>
    /// Raises the event with this DBA as sender. Nothing happens when there are no subscribers.
    /// </summary>
    protected virtual void OnOperationFailed(DBAEventArgs e)
    {
        if (OperationFailed != null) OperationFailed(this, e);
    }

    protected virtual void OnOperationDebug(DBAEventArgs e)
    {
        if (OperationDebug != null) OperationDebug(this, e);
    }

    /// <summary>
    /// Virtual so a derived class can add its own cleanup and call this base method.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // With disposing false it returns before _disposed is set, so a later Dispose(true) still
        // releases everything.
        if (!disposing)
            return;

        // A repeated Dispose(true) does nothing after the first.
        if (_disposed)
            return;

        // Set before the releases below, so an exception during release still counts this instance
        // as disposed.
        _disposed = true;

        //IMPORTANT: This locale cache must be cleared before the connection is closed, otherwise an exception is thrown in Dispose-Method of OledbCommand in attempt to 
        // dispose the underlying DataReader which is broken now because the connection has closed
        LumsearchDataAccess?.Dispose();
        // Releases the DBI only after LumsearchDataAccess, the order the comment above requires.
        _dbi.Dispose();
        // Clears only this instance's item cache. The static file cache is left intact because
        // other DBA instances share it.
        _objectCache.Clear();

    }
    #endregion

    /// <summary>
    /// Public entry of the dispose pattern. It runs the managed cleanup once.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // Stops a finalizer, if a derived class adds one, from running after this explicit
        // disposal.
        GC.SuppressFinalize(this);
    }
}
