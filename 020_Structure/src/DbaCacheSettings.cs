/*
 * Holds a set of cache switches, two cache strategies and three size limits, and copies them onto
 * a DBA instance through SetDbaCache. Default keeps every switch off, with LRU strategies and
 * limits of 250 items, 10 articles and 20 MB of files. All switches everything on, with LFU
 * strategies, 10000 items, 1 article and 50 MB. The copy constructor and SetDbaCache each transfer
 * all 25 properties, so a new property has to be added to both, and to All if it should be on
 * there.
 */
namespace Structure
{
    public sealed class DbaCacheSettings
    {
        #region Fields

        public bool UseCatalogueCache { get; set; }

        public bool UseNodeCache { get; set; }
        
        public bool UseLdiCache { get; set; }

        public bool UseLsAttributeCache { get; set; }

        public bool UseNodeCacheForAllNodeTypes { get; set; }

        public bool UseFileContentCache { get; set; }

        public bool UseInformationCache { get; set; }

        public bool UseAccessoryCache { get; set; }

        public bool UseFileContentTableCache { get; set; }

        public bool UseFileContentTableCacheByFileNodeId { get; set; }

        public bool UseLinkCache { get; set; }

        public bool UseGeometryDataCache { get; set; }

        public bool UseGeometryModificationCache { get; set; }

        public bool UseGeometryLeoHeightCache { get; set; }

        public bool UseLampDataObjCache { get; set; }

        public bool UsePhotoDataCache { get; set; }

        public bool UseSpectrumCache { get; set; }

        public bool UseMountingTypeIdCache { get; set; }

        public bool UseMountingCache { get; set; }

        public bool UseArticleStatusCache { get; set; }

        /// <summary>
        /// Starts at LRU on a new instance; All overrides both strategies with LFU.
        /// </summary>
        public DBA.CacheStrategy ArticleCacheStrategy { get; set; } = DBA.CacheStrategy.LRU;

        public DBA.CacheStrategy ItemCacheStrategy { get; set; } = DBA.CacheStrategy.LRU;

        /// <summary>
        /// Item and article limits are handed to DBA unchanged; All raises the item limit to 10000
        /// and lowers the article limit to 1.
        /// </summary>
        public long ItemCacheLimit { get; set; } = 250;

        public long ArticleCacheLimit { get; set; } = 10;

        /// <summary>
        /// Counted in bytes: 20 * 1024 * 1024 = 20971520, while All uses 50 * 1024 * 1024 =
        /// 52428800.
        /// </summary>
        public long FileCacheLimit { get; set; } = 20971520; // Default is 20MB

        #endregion

        /// <summary>
        /// A fresh instance with the property defaults. The field is readonly but the instance is
        /// not, so setting a property on Default or All changes that preset for every later user;
        /// copy it with the copy constructor before altering it.
        /// </summary>
        public static readonly DbaCacheSettings Default = new DbaCacheSettings();

        public static readonly DbaCacheSettings All = new DbaCacheSettings()
        {
            UseCatalogueCache = true,
            UseNodeCache = true,
            UseNodeCacheForAllNodeTypes = true,
            UseFileContentCache = true,
            UseLdiCache = true,
            UseLsAttributeCache = true,
            UseInformationCache = true,
            UseAccessoryCache = true,
            UseFileContentTableCache = true,
            UseFileContentTableCacheByFileNodeId = true,
            UseLinkCache = true,
            UseGeometryDataCache = true,
            UseGeometryModificationCache = true,
            UseGeometryLeoHeightCache = true,
            UsePhotoDataCache = true,
            UseLampDataObjCache = true,
            UseSpectrumCache = true,
            UseMountingTypeIdCache = true,
            UseMountingCache = true,
            UseArticleStatusCache = true,
            ArticleCacheStrategy = DBA.CacheStrategy.LFU,
            ItemCacheStrategy = DBA.CacheStrategy.LFU,
            ArticleCacheLimit = 1,
            ItemCacheLimit = 10000,
            FileCacheLimit = 50 * 1024 * 1024
        };

        /// <summary>
        /// Leaves every property at its initializer or type default, so all switches are false.
        /// </summary>
        public DbaCacheSettings()
            : base() { }

        /// <summary>
        /// Copies every setting field by field, so later changes to either instance leave the other
        /// untouched; a null other throws NullReferenceException on the first read.
        /// </summary>
        public DbaCacheSettings(DbaCacheSettings other)
        {
            // Catalogue caches
            this.UseCatalogueCache = other.UseCatalogueCache;
            this.UseNodeCache      = other.UseNodeCache;
            this.UseLdiCache       = other.UseLdiCache;
            this.UseLsAttributeCache = other.UseLsAttributeCache;
            this.UseNodeCacheForAllNodeTypes = other.UseNodeCacheForAllNodeTypes;
            this.UseFileContentCache = other.UseFileContentCache;
            this.UseInformationCache = other.UseInformationCache;
            this.UseAccessoryCache = other.UseAccessoryCache;
            this.UseFileContentTableCache = other.UseFileContentTableCache;
            this.UseFileContentTableCacheByFileNodeId = other.UseFileContentTableCacheByFileNodeId;
            this.UseLinkCache = other.UseLinkCache;
            this.UseGeometryDataCache = other.UseGeometryDataCache;
            this.ArticleCacheStrategy = other.ArticleCacheStrategy;
            this.ItemCacheStrategy = other.ItemCacheStrategy;
            this.ArticleCacheLimit = other.ArticleCacheLimit;
            this.ItemCacheLimit = other.ItemCacheLimit;
            this.FileCacheLimit = other.FileCacheLimit;
            this.UsePhotoDataCache = other.UsePhotoDataCache;
            this.UseGeometryModificationCache = other.UseGeometryModificationCache;
            this.UseGeometryLeoHeightCache = other.UseGeometryLeoHeightCache;
            this.UseLampDataObjCache = other.UseLampDataObjCache;
            this.UseSpectrumCache = other.UseSpectrumCache;
            this.UseMountingTypeIdCache = other.UseMountingTypeIdCache;
            this.UseMountingCache = other.UseMountingCache;
            this.UseArticleStatusCache = other.UseArticleStatusCache;
        }

        /// <summary>
        /// Pushes every setting onto the given DBA; the cache switches are set on that instance,
        /// while FileCacheLimit goes to a static member shared by all DBA instances.
        /// </summary>
        public void SetDbaCache(DBA dba)
        {
            dba.UseCatalogueCache          = UseCatalogueCache;
            dba.UseFileContentCache        = UseFileContentCache;
            dba.ArticleCacheStrategy       = ArticleCacheStrategy;
            dba.ItemCacheStrategy          = ItemCacheStrategy;
            dba.ItemCacheLimit             = ItemCacheLimit;
            dba.ArticleCacheLimit          = ArticleCacheLimit;
            dba.UseNodeCache               = UseNodeCache;
            dba.UseNodeCacheForAllNodeTypes = UseNodeCacheForAllNodeTypes;
            dba.UseLsAttributeCache        = UseLsAttributeCache;
            dba.UseLdiCache                = UseLdiCache;
            dba.UseInformationCache        = UseInformationCache;
            dba.UseAccessoryCache          = UseAccessoryCache;
            dba.UseFileContentTableCache   = UseFileContentTableCache;
            dba.UseFileContentTableCacheByFileNodeId = UseFileContentTableCacheByFileNodeId;
            // Static assignment: the file cache limit from the most recent SetDbaCache call
            // applies to every DBA, not only to dba.
            DBA.FileCacheLimit             = FileCacheLimit;
            dba.UseLinkCache               = UseLinkCache;
            dba.UseGeometryDataCache       = UseGeometryDataCache;
            dba.UsePhotoDataCache          = UsePhotoDataCache;
            dba.UseGeometryModificationCache = UseGeometryModificationCache;
            dba.UseGeometryLeoHeightCache = UseGeometryLeoHeightCache;
            dba.UseLampDataObjCache = UseLampDataObjCache;
            dba.UseSpectrumCache = UseSpectrumCache;
            dba.UseMountingTypeIdCache = UseMountingTypeIdCache;
            dba.UseMountingCache = UseMountingCache;
            dba.UseArticleStatusCache = UseArticleStatusCache;
        }
    }
}
