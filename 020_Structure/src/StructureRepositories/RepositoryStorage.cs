using System;
using System.Collections.Generic;
using Structure;

namespace StructureRepositories
{
    /// <summary>
    /// What the repositories of one DBA share: the caches and their statistics, the cache
    /// switches, the loading modes and the map that resolves geometry parents during one save or
    /// load. DBA registers one instance, so every Resolve gives the same object.
    /// </summary>
    internal class RepositoryStorage
    {
        /// <summary>DBA hands in its DBI; the repositories take their own, so it is not kept.</summary>
        public RepositoryStorage(DBI dbi)
        {
        }

        public string DbPath { get; set; }

        public string ConnectionStringTemplate { get; set; }

        public Dictionary<Geometry, object> TempIdTable { get; set; }

        public ContentCache FileContentCache { get; set; }

        public bool DeactivateFileCache { get; set; }

        public ObjectCache ObjectCache { get; set; }

        public ObjectCache ArticleCache { get; set; }

        /// <summary>
        /// [0] hits, [1] misses.
        /// </summary>
        public long[] ObjectCacheStats { get; set; }

        public long[] ArticleCacheStats { get; set; }

        public bool ForSearchTableBuilderOnly { get; set; }

        public bool ForUldUsageOnly { get; set; }

        public bool GetOnlyLdcInfos { get; set; }

        public bool WithoutGroups { get; set; }

        public bool LoadFileContentWithoutLdi { get; set; }

        public bool UseAccessoryCache { get; set; }

        public bool UseCatalogueCache { get; set; }

        public bool UseFileContentCache { get; set; }

        public bool UseFileContentTableCache { get; set; }

        public bool UseFileContentTableCacheByFileNodeId { get; set; }

        public bool UseGeometryDataCache { get; set; }

        public bool UseInformationCache { get; set; }

        public bool UseLdiCache { get; set; }

        public bool UseLinkCache { get; set; }

        public bool UseNodeCache { get; set; }

        public bool UseNodeCacheForAllNodeTypes { get; set; }

        public bool UseLsAttributeCache { get; set; }

        public bool UseLampDataObjCache { get; set; }

        public bool UseGeometryLeoHeightCache { get; set; }

        public bool UseGeometryModificationCache { get; set; }

        public bool UsePhotoDataCache { get; set; }

        public bool UseSpectrumCache { get; set; }

        public bool UseMountingTypeIdCache { get; set; }

        public bool UseMountingCache { get; set; }

        public bool UseArticleStatusCache { get; set; }

        /// <summary>
        /// Raised when a repository reports a failed operation that it handled itself.
        /// </summary>
        public event EventHandler<DBAEventArgs> OperationFailed;

        public void OnOperationFailed(DBAEventArgs e)
        {
            OperationFailed?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when a repository reports a notable step of an operation that went on.
        /// </summary>
        public event EventHandler<DBAEventArgs> OperationDebug;

        public void OnOperationDebug(DBAEventArgs e)
        {
            OperationDebug?.Invoke(this, e);
        }
    }
}
