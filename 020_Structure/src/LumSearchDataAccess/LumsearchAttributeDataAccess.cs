/*
 * Reads and writes searchable article attributes and attribute templates in an OLE DB database
 * reached through one DBA object. Reads look a definition up by ReplicationID, then branch on its
 * type (Tagged, Numeric, MultipleNumeric, Range, String) to attach the article's value in a typed
 * wrapper. Writes wrap an ArticleAttribute in its typed view and pass it to a per-type saver,
 * which selects first and then deletes, updates or inserts. When RepositoryStorage has both
 * UseCatalogueCache and UseLsAttributeCache on, definitions, texts and values are read from the
 * shared ObjectCache after the first load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Dial.Data.OleDatabases;
using Structure.LumSearchDataAccess.DataStructure;
using Structure.Repositories;
using AttributeType = Structure.LumSearchDataAccess.DataStructure.AttributeType;

namespace Structure.LumSearchDataAccess
{
    /// <summary>
    /// Implements the attribute, template and value interfaces over the single DBA passed in. Reads
    /// and writes run their SQL through _dba. Many methods begin and end transactions on it, so
    /// those calls share the DBA's transaction state.
    /// </summary>
    public class LumsearchAttributeDataAccess : ILumsearchAttributeDataAccess, IDisposable, IAttributeDataAccess, ITemplateManager
    {
        /// <summary>
        /// The only field the class holds. It supplies the connection, transaction handling and the
        /// service locator that resolves RepositoryStorage. The caller creates it, and Dispose only
        /// rolls back its transaction or closes its connection.
        /// </summary>
        private readonly DBA _dba;

        public LumsearchAttributeDataAccess(DBA dba)
        {
            _dba = dba;

            // Checks at construction that the database file exists and throws
            // FileNotFoundException with that path if it does not, so no query ever runs against
            // an absent file.
            if (!System.IO.File.Exists(dba.PathToDatabaseFile))
            {
                throw new FileNotFoundException("Database path not found.", dba.PathToDatabaseFile);
            }
        }

        public bool SaveAttributeData(ArticleAttribute attribute, int articleId)
        {
            // An Unchanged attribute is not written and the method returns false, which lets
            // callers such as AssignTemplate tell that nothing reached the database for it.
            if (attribute.DataState == DataState.Unchanged)
            {
                return false;
            }

            // Each case wraps the generic attribute in its typed view and passes it with the
            // article id to the matching saver. Every saver opens and ends its own transaction, so
            // one call here is one self-contained write.
            switch (attribute.Type)
            {
                case AttributeType.Tagged:
                {
                    var taggedAttributeData = new TaggedAttributeData(attribute);
                    SaveTaggedAttributeData(taggedAttributeData, articleId);
                    break;
                }

                case AttributeType.Numeric:
                {
                    var numericAttributeData = new NumericAttributeData(attribute);
                    SaveNumericAttributeData(numericAttributeData, articleId);
                    break;
                }

                case AttributeType.MultipleNumeric:
                {
                    var multipleDiscreteNumericAttributeData = new MultipleDiscreteNumericAttributeData(attribute);
                    SaveMultipleDiscreteNumericAttributeData(multipleDiscreteNumericAttributeData, articleId);
                    break;
                }

                case AttributeType.Range:
                {
                    var numericRangeAttributeData = new NumericRangeAttributeData(attribute);
                    SaveNumericRangeAttributeData(numericRangeAttributeData, articleId);
                    break;
                }

                case AttributeType.String:
                {
                    var textualAttributeData = new TextualAttributeData(attribute);
                    SaveTextualAttributeData(textualAttributeData, articleId);
                    break;
                }

                // A type outside the five handled members is ignored and reported as false,
                // exactly like an Unchanged attribute.
                default:
                    return false;
            }

            // True only says that a saver ran. It may have inserted, updated or deleted a row, or
            // returned early without writing.
            return true;
        }

        public void Dispose()
        {
            // Dispose(true) does the rollback-or-close work. SuppressFinalize then tells the
            // runtime not to run a finalizer for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public string GetImportedXmlCheckSum()
        {
            throw new NotImplementedException();
        }

        public AttributeGroup GetLocalizedGroupAttributeInitData(string attributeGroupReplicationId)
        {
            // Convenience overload that always asks for the query to run in a transaction.
            return GetLocalizedGroupAttributeInitData(attributeGroupReplicationId, true);
        }

        public AttributeGroup GetLocalizedGroupAttributeInitData(string attributeGroupReplicationId, bool useTransaction)
        {
            // Finds the group by ReplicationID. Only the first matching row is used if several
            // exist.
            const string sqlGetAttributeGroup = "SELECT * FROM LS_AttributeGroup WHERE ReplicationID = [ReplicationID:];";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("ReplicationID:", System.Data.OleDb.OleDbType.VarWChar, attributeGroupReplicationId));

            using (var attributeGroupResultTable = _dba.ExecuteDBQuery(sqlGetAttributeGroup, cmdParams, useTransaction))
            {
                // An unknown ReplicationID yields null rather than an empty group, so callers must
                // check before using the result.
                if (attributeGroupResultTable.Rows.Count == 0)
                {
                    return null;
                }

                var attributeGroupRow = attributeGroupResultTable.Rows[0];
                var attributeGroup = new AttributeGroup();
                attributeGroup.ReplicationId = attributeGroupReplicationId;
                // The group's display name comes from the InternalName column. Translations starts
                // as an empty list so a group with no text rows still has a non-null list.
                attributeGroup.GroupDisplayName = (string)attributeGroupRow["InternalName"];
                attributeGroup.Translations = new List<KeyValuePair<int, string>>();

                const string sqlGetAttributeGroupText =
                    "SELECT * FROM LS_AttributeGroupText WHERE AttributeGroupID=[AttributeGroupID:];";

                // The AttributeGroupID from the group row keys the next two queries. A new
                // parameter collection is built for each query instead of reusing the earlier one.
                cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                cmdParams.Add(new OleDatabaseCommandParameter("AttributeGroupID:", System.Data.OleDb.OleDbType.Integer,
                    attributeGroupRow["AttributeGroupID"]));

                using (var attributeGroupTextResultTable =
                       _dba.ExecuteDBQuery(sqlGetAttributeGroupText, cmdParams, useTransaction))
                {
                    // Each LS_AttributeGroupText row adds one (languageID, DisplayName) pair in
                    // the order the query returns them. A repeated language id is kept as a second
                    // pair.
                    foreach (DataRow row in attributeGroupTextResultTable.Rows)
                    {
                        var languageId = (int)row["languageID"];
                        var displayName = (string)row["DisplayName"];

                        var keyValuePair = new KeyValuePair<int, string>(languageId, displayName);
                        attributeGroup.Translations.Add(keyValuePair);
                    }

                    const string sqlGetAttribute =
                        "SELECT * FROM LS_Attribute WHERE AttributeGroupID=[AttributeGroupID:];";

                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("AttributeGroupID:",
                        System.Data.OleDb.OleDbType.Integer, attributeGroupRow["AttributeGroupID"]));

                    using (var attributeResultTable = _dba.ExecuteDBQuery(sqlGetAttribute, cmdParams, useTransaction))
                    {
                        // Attributes is created empty before the loop, so a group with no
                        // LS_Attribute rows returns an empty list, never null.
                        attributeGroup.Attributes = new List<ArticleAttribute>();

                        foreach (var attribute in attributeResultTable.Rows)
                        {
                            // Each attribute of the group is reloaded by its ReplicationID through
                            // the single-argument overload. That overload always passes true for
                            // useTransaction, whatever this method received, and it can return
                            // null when the cached path does not find the ID.
                            string attributeReplicationId = (string)((DataRow)attribute)["ReplicationID"];
                            attributeGroup.Attributes.Add(GetLocalizedAttributeInitData(attributeReplicationId));
                        }

                        return attributeGroup;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a map from AttributeID to every (languageID, DisplayName) pair in
        /// LS_AttributeText with one query. When both cache flags are on, the map is stored in the
        /// object cache under "ls_attr_texts", and later calls return that same dictionary
        /// instance. ObjectCacheStats[0] is incremented on a hit and ObjectCacheStats[1] when the
        /// map is stored.
        /// </summary>
        private Dictionary<int, List<KeyValuePair<int, string>>> GetAttributeTexts(bool useTransaction)
        {
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            // Both UseCatalogueCache and UseLsAttributeCache must be true to use the cache. If
            // either is off, the table is read on every call and nothing is stored.
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                if (repoStorage.ObjectCache.TryGetItem("ls_attr_texts", out var result))
                {
                    var attrTexts = (Dictionary<int, List<KeyValuePair<int, string>>>)result;
                    repoStorage.ObjectCacheStats[0]++;
                    return attrTexts;
                }
            }

            var queryResult = new Dictionary<int, List<KeyValuePair<int, string>>>();
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            const string sqlQuery = "SELECT * FROM LS_AttributeText";

            using (var attributeResultTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, useTransaction))
            {
                foreach (DataRow row in attributeResultTable.Rows)
                {
                    var attributeId = (int)row["AttributeID"];
                    var languageId = (int)row["languageID"];
                    var displayName = (string)row["DisplayName"];

                    var keyValuePair = new KeyValuePair<int, string>(languageId, displayName);
                    // Groups rows by AttributeID: the first row for an id creates its list and
                    // later rows append to it. Example: rows (5,1,"A"), (5,2,"B"), (6,1,"C") give
                    // {5: [(1,"A"),(2,"B")], 6: [(1,"C")]}.
                    if (!queryResult.TryGetValue(attributeId, out var keyValuePairs))
                    {
                        keyValuePairs = queryResult[attributeId] = new List<KeyValuePair<int, string>>();
                    }

                    keyValuePairs.Add(keyValuePair);
                }

                // The map is cached only after it has been fully built, so a failure while reading
                // rows leaves nothing half-filled in the cache.
                if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
                {
                    repoStorage.ObjectCache.Add("ls_attr_texts", queryResult);
                    repoStorage.ObjectCacheStats[1]++;
                }

                return queryResult;
            }
        }

        public ArticleAttribute GetLocalizedAttributeInitData(string attributeReplicationId)
        {
            // Convenience overload that always asks for the queries to run in a transaction.
            return GetLocalizedAttributeInitData(attributeReplicationId, true);
        }

        public ArticleAttribute GetLocalizedAttributeInitData(string attributeReplicationId, bool useTransaction)
        {
            // Returns one attribute definition with its translations and no per-article value.
            // With caching on it copies from the whole-table map built by the private overload.
            // With caching off it runs two queries, first the attribute row and then its texts.
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                // Returns a new ArticleAttribute copied from the cached entry, with Translations
                // copied by ToList. Callers that set Data or DataState, or add translations,
                // therefore do not change the cached object.
                if (GetLocalizedAttributeInitData(useTransaction).TryGetValue(attributeReplicationId, out var attributeRow))
                {
                    return new ArticleAttribute
                    {
                        ReplicationId = attributeRow.ReplicationId,
                        LocalizedDisplayName = attributeRow.LocalizedDisplayName,
                        Id = attributeRow.Id,
                        Type = attributeRow.Type,
                        Translations = attributeRow.Translations.ToList()
                    };
                }

                // In cache mode a ReplicationID missing from the map returns null without querying
                // the database.
                return null;
            }

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationID:]", System.Data.OleDb.OleDbType.VarWChar,
                attributeReplicationId));

            const string sqlQuery = "SELECT * FROM LS_Attribute WHERE ReplicationID = [ReplicationID:];";

            using (var attributeResultTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, useTransaction))
            {
                // With caching off, an unknown ReplicationID also yields null.
                if (attributeResultTable.Rows.Count == 0)
                {
                    return null;
                }

                var attributeRow = attributeResultTable.Rows[0];
                // CreateArticleAttributeInitData maps the identifying columns. The translations
                // are then loaded from LS_AttributeText by this row's AttributeID.
                var articleAttribute = CreateArticleAttributeInitData(attributeRow);
                articleAttribute.Translations = new List<KeyValuePair<int, string>>();

                const string sqlQueryTranslations = "SELECT * FROM LS_AttributeText WHERE AttributeID=[AttributeID:];";

                cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                    attributeRow["AttributeID"]));

                using (var translationResultTable =
                       _dba.ExecuteDBQuery(sqlQueryTranslations, cmdParams, useTransaction))
                {
                    // Each text row adds one (languageID, DisplayName) pair. An attribute with no
                    // texts keeps the empty list created above.
                    foreach (DataRow row in translationResultTable.Rows)
                    {
                        var languageId = (int)row["languageID"];
                        var displayName = (string)row["DisplayName"];

                        var keyValuePair = new KeyValuePair<int, string>(languageId, displayName);
                        articleAttribute.Translations.Add(keyValuePair);
                    }

                    // DataState Empty marks a definition with no value attached yet. The
                    // per-article loaders overwrite Data and DataState afterwards.
                    articleAttribute.DataState = DataState.Empty;
                    return articleAttribute;
                }
            }
        }


        /// <summary>
        /// Builds a map from ReplicationID to ArticleAttribute covering every LS_Attribute row,
        /// each with its translations, and caches it under "ls_attr_initdata". Its only caller is
        /// the cached branch of the public overload, so both cache flags are already on when it
        /// runs.
        /// </summary>
        private Dictionary<string, ArticleAttribute> GetLocalizedAttributeInitData(bool useTransaction)
        {
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                if (repoStorage.ObjectCache.TryGetItem("ls_attr_initdata", out var result))
                {
                    var attributes = (Dictionary<string, ArticleAttribute>)result;
                    repoStorage.ObjectCacheStats[0]++;
                    return attributes;
                }
            }

            var localizedAttributesResult = new Dictionary<string, ArticleAttribute>();
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            const string sqlQuery = "SELECT * FROM LS_Attribute;";

            using (var attributeResultTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, useTransaction))
            {
                // Select is deferred, so each row becomes an ArticleAttribute only as the foreach
                // below enumerates it.
                var results = attributeResultTable.Rows.Cast<DataRow>()
                    .Select(delegate(DataRow attributeRow)
                    {
                        var articleAttribute = CreateArticleAttributeInitData(attributeRow);
                        return articleAttribute;
                    });

                foreach (var articleAttribute in results)
                {
                    // Assignment through the indexer means a repeated ReplicationID keeps the
                    // attribute from the last row read instead of throwing.
                    localizedAttributesResult[articleAttribute.ReplicationId] = articleAttribute;

                    // GetAttributeTexts is called once per attribute, but with caching on only the
                    // first call reads LS_AttributeText and the rest hit the cache. Translations
                    // gets a ToList copy, so the two cached maps never share a list. Attributes
                    // without text rows get an empty list, never null.
                    if (GetAttributeTexts(useTransaction).TryGetValue(articleAttribute.Id,
                            out var translations))
                    {
                        articleAttribute.Translations = translations.ToList();
                    }
                    else
                    {
                        articleAttribute.Translations = new List<KeyValuePair<int, string>>();
                    }
                }

                // Stored only once every attribute has its translations, so cache readers never
                // see a partly filled map.
                if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
                {
                    repoStorage.ObjectCache.Add("ls_attr_initdata", localizedAttributesResult);
                    repoStorage.ObjectCacheStats[1]++;
                }

                return localizedAttributesResult;
            }
        }

        private static ArticleAttribute CreateArticleAttributeInitData(DataRow attributeRow)
        {
            // Maps ReplicationID, InternalName (as LocalizedDisplayName) and AttributeID from an
            // LS_Attribute row. It is static and reads nothing but the row.
            var articleAttribute = new ArticleAttribute
            {
                ReplicationId = (string)attributeRow["ReplicationID"],
                LocalizedDisplayName = (string)attributeRow["InternalName"],
                Id = (int)attributeRow["AttributeID"]
            };

            // A NULL AttributeType column is read as Tagged. Any stored integer is cast to the
            // enum as is, so a number outside the named members produces a type that the loaders'
            // switch passes through and SaveAttributeData answers with false.
            if (attributeRow["AttributeType"] is DBNull)
            {
                articleAttribute.Type = AttributeType.Tagged;
            }
            else
            {
                articleAttribute.Type = (AttributeType)attributeRow["AttributeType"];
            }

            return articleAttribute;
        }

        public void SaveAttributeGroups(IList<AttributeGroup> attributeGroups)
        {
            // Upserts every group by ReplicationID, then writes its translations and its
            // attributes, with their details and translations, inside the transaction opened here
            // and ended after the loop. A SELECT before each write decides between UPDATE and
            // INSERT, so the same call works whether or not the group is already stored.
            _dba.BeginTransaction();

            foreach (var group in attributeGroups)
            {
                var exists = false;
                const string retrievalQuery = "SELECT * FROM LS_AttributeGroup WHERE ReplicationID = [ReplicationID:];";
                var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

                cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationID:]", System.Data.OleDb.OleDbType.VarWChar,
                    group.ReplicationId));
                // The existence check runs with useTransaction true, so it uses the transaction
                // opened above.
                using (var table = _dba.ExecuteDBQuery(retrievalQuery, cmdParams, true))
                {
                    if (table.Rows.Count > 0)
                    {
                        exists = true;
                    }

                    string insertQuery;
                    // For an existing group only InternalName is updated. Its stored
                    // AttributeGroupID is left as it was.
                    if (exists)
                    {
                        insertQuery =
                            $"UPDATE LS_AttributeGroup SET InternalName = [InternalName:] WHERE ReplicationID = [ReplicationID:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[InternalName:]",
                            System.Data.OleDb.OleDbType.VarWChar, group.GroupDisplayName));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationID:]",
                            System.Data.OleDb.OleDbType.VarWChar, group.ReplicationId));
                    }
                    else
                    {
                        // A new group is inserted with the caller's group.Id as AttributeGroupID,
                        // so Id must already be set before this method is called.
                        insertQuery =
                            $"INSERT INTO LS_AttributeGroup (AttributeGroupID, ReplicationID, InternalName) VALUES ([AttributeGroupID:], [ReplicationID:], [InternalName:])";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeGroupID:]",
                            System.Data.OleDb.OleDbType.Integer, group.Id));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationID:]",
                            System.Data.OleDb.OleDbType.VarWChar, group.ReplicationId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[InternalName:]",
                            System.Data.OleDb.OleDbType.VarWChar, group.GroupDisplayName));

                        // The current transaction is ended and a new one begun just before the
                        // INSERT. The insert therefore runs in a fresh transaction, separate from
                        // the statements already issued for earlier groups.
                        _dba.EndTransaction();
                        _dba.BeginTransaction();
                    }

                    _dba.ExecuteDBNonQuery(insertQuery, cmdParams, true);

                    // Translations and attributes are keyed by the caller's group.Id on both
                    // paths, so that Id must match the AttributeGroupID stored for the group.
                    SaveAttributeGroupTranslations(group, group.Id);
                    SaveAttributes(group, group.Id);
                }
            }

            // Ends the transaction that is open after the last group, either the one begun at the
            // start or the one restarted before the last insert.
            _dba.EndTransaction();
        }

        public AttributeGroup GetLocalizedGroupAttributeInitData(string attributeGroupReplicationId, int articleId)
        {
            // Convenience overload that always asks for the queries to run in a transaction.
            return GetLocalizedGroupAttributeInitData(attributeGroupReplicationId, articleId, true);
        }

        public AttributeGroup GetLocalizedGroupAttributeInitData(string attributeGroupReplicationId, int articleId,
            bool useTransaction)
        {
            // Loads the group definition, then replaces each attribute's Data with that article's
            // value from the per-article loader. Only Data is copied across, so DataState and the
            // attribute object stay as they were loaded with the group. Each attribute is
            // therefore looked up twice: once with the group and once inside the per-article
            // loader.
            var group = GetLocalizedGroupAttributeInitData(attributeGroupReplicationId, useTransaction);

            foreach (var attribute in group.Attributes)
            {
                attribute.Data = GetLocalizedAttributeInitData(attribute.ReplicationId, articleId, useTransaction).Data;
            }

            return group;
        }

        public ArticleAttribute GetLocalizedAttributeInitData(string attributeReplicationId, int articleId)
        {
            // Convenience overload that always asks for the queries to run in a transaction.
            return GetLocalizedAttributeInitData(attributeReplicationId, articleId, true);
        }

        public ArticleAttribute GetLocalizedAttributeInitData(string attributeReplicationId, int articleId,
            bool useTransaction)
        {
            // Loads the definition first. The switch then replaces it with a typed wrapper that
            // holds this article's value. A type outside the five cases falls through and is
            // returned as a plain definition with no value.
            var attribute = GetLocalizedAttributeInitData(attributeReplicationId, useTransaction);

            switch (attribute.Type)
            {
                case AttributeType.Range:
                    attribute = GetRangeAttributeData(attribute, articleId, useTransaction);
                    break;
                case AttributeType.Tagged:
                    attribute = GetTaggedAttributeData(attribute, articleId, useTransaction);
                    break;
                case AttributeType.Numeric:
                    attribute = GetNumericAttributeData(attribute, articleId, useTransaction);
                    break;
                case AttributeType.MultipleNumeric:
                    attribute = GetMultipleNumericAttributeData(attribute, articleId, useTransaction);
                    break;
                case AttributeType.String:
                    attribute = GetTextualAttributeData(attribute, articleId, useTransaction);
                    break;
            }

            return attribute;
        }

        private Dictionary<int, Dictionary<int, List<LsAttributeValuesCache>>> GetLsAttributeValuesUsingCache(
            bool useTransaction)
        {
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                if (repoStorage.ObjectCache.TryGetItem("ls_attribute_value_data", out var result))
                {
                    var lsAttributeValues = (Dictionary<int, Dictionary<int, List<LsAttributeValuesCache>>>)result;
                    repoStorage.ObjectCacheStats[0]++;
                    return lsAttributeValues;
                }
            }

            const string sqlGetLsAttributeValues = "SELECT * FROM LS_AttributeValues";

            // The query has no placeholders, so null is passed as the parameter collection.
            using (var lsAttrValuesResultTable =
                   _dba.ExecuteDBQuery(sqlGetLsAttributeValues, null, useTransaction))
            {
                var queryResult =
                    new Dictionary<int, Dictionary<int, List<LsAttributeValuesCache>>>();

                foreach (DataRow attribute in lsAttrValuesResultTable.Rows)
                {
                    // A row whose ArticleNodeId or AttributeID is NULL has no place in the map and
                    // is dropped.
                    var articleNodeId = attribute["ArticleNodeId"];
                    if (articleNodeId == DBNull.Value)
                    {
                        continue;
                    }

                    var attributeId = attribute["AttributeID"];
                    if (attributeId == DBNull.Value)
                    {
                        continue;
                    }

                    var textValue = attribute["TextValue"];
                    var minValue = attribute["MinValue"];
                    var maxValue = attribute["MaxValue"];
                    var singleValue = attribute["SingleValue"];
                    var dataState = attribute["DataState"];
                    var dataMined = attribute["IsDataMined"];
                    var dataMinerVersion = attribute["DataMinerVersion"];

                    // NULL columns become null for TextValue, MinValue, MaxValue and SingleValue,
                    // DataState 0 cast to the enum, false for IsDataMined and 0 for
                    // DataMinerVersion. SingleValue keeps the provider's raw object, because
                    // tagged, numeric and multi-numeric values share that column and each loader
                    // converts it in its own way.
                    var lsAttrCache = new LsAttributeValuesCache
                    {
                        ArticleNodeId = Convert.ToInt32(articleNodeId),
                        AttributeId = Convert.ToInt32(attributeId),
                        TextValue = textValue == DBNull.Value ? null : (string)textValue,
                        MinValue = minValue == DBNull.Value ? null : Convert.ToDouble(minValue),
                        MaxValue = maxValue == DBNull.Value ? null : Convert.ToDouble(maxValue),
                        SingleValue = singleValue == DBNull.Value ? null : singleValue,
                        DataState = (DataState)(dataState == DBNull.Value ? 0 : Convert.ToInt32(dataState)),
                        IsDataMined = dataMined != DBNull.Value && Convert.ToBoolean(dataMined),
                        DataMinerVersion = dataMinerVersion == DBNull.Value ? 0 : Convert.ToInt32(dataMinerVersion)
                    };

                    // The inner dictionary for a node is created the first time that node appears.
                    // The list for an attribute is created in the same way below.
                    if (!queryResult.TryGetValue(lsAttrCache.ArticleNodeId, out var attributeCache))
                    {
                        queryResult[lsAttrCache.ArticleNodeId] = attributeCache =
                            new Dictionary<int, List<LsAttributeValuesCache>>();
                    }

                    if (!attributeCache.TryGetValue(lsAttrCache.AttributeId, out var lsAttrValReferences))
                    {
                        attributeCache[lsAttrCache.AttributeId] = lsAttrValReferences =
                            new List<LsAttributeValuesCache>();
                    }

                    // Several rows for the same node and attribute, as the multiple-numeric saver
                    // writes them, collect in one list in the order the query returned them.
                    lsAttrValReferences.Add(lsAttrCache);
                }

                if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
                {
                    repoStorage.ObjectCache.Add("ls_attribute_value_data", queryResult);
                    repoStorage.ObjectCacheStats[1]++;
                }

                return queryResult;
            }
        }

        private NumericRangeAttributeData GetRangeAttributeData(ArticleAttribute attributeData, int articleNodeId,
            bool useTransaction)
        {
            // Returns a NumericRangeAttributeData holding a RangeValue from the first value row
            // for this article and attribute. Data is null and DataState Empty when there is no
            // row.
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                var lsAttributes = GetLsAttributeValuesUsingCache(useTransaction);
                // Data and DataState are reset first, so a miss at either map level, or an empty
                // list, leaves Data null and DataState Empty.
                attributeData.Data = null;
                attributeData.DataState = DataState.Empty;

                if (lsAttributes.TryGetValue(articleNodeId, out var attrCache))
                {
                    if (attrCache.TryGetValue(attributeData.Id, out var lsAttrValues) && lsAttrValues.Count > 0)
                    {
                        // GetValueOrDefault turns a NULL MinValue or MaxValue into 0. For example,
                        // Min NULL and Max 5 give the range 0..5. Only the first row in the list
                        // is used.
                        attributeData.Data = new RangeValue
                        {
                            Min = lsAttrValues[0].MinValue.GetValueOrDefault(),
                            Max = lsAttrValues[0].MaxValue.GetValueOrDefault()
                        };

                        attributeData.DataState = lsAttrValues[0].DataState;
                    }
                }

                return new NumericRangeAttributeData(attributeData);
            }

            // The uncached path runs one parameterized query for this attribute and article and
            // reads only its first row.
            const string sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            cmdParams.Add(new OleDatabaseCommandParameter("AttributeID:", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("ArticleNodeId:", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            using (var attributeResultTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, useTransaction))
            {
                if (attributeResultTable.Rows.Count > 0)
                {
                    RangeValue range = new RangeValue();
                    range.Min = Convert.ToDouble(attributeResultTable.Rows[0]["MinValue"]);
                    range.Max = Convert.ToDouble(attributeResultTable.Rows[0]["MaxValue"]);

                    attributeData.Data = range;
                    // The stored integer DataState is cast back to the enum unchanged.
                    attributeData.DataState = (DataState)attributeResultTable.Rows[0]["DataState"];
                }
                else
                {
                    attributeData.Data = null;
                    attributeData.DataState = DataState.Empty;
                }

                var numericAttributeData = new NumericRangeAttributeData(attributeData);

                return numericAttributeData;
            }
        }

        private ArticleAttribute GetTextualAttributeData(ArticleAttribute attributeData, int articleNodeId,
            bool useTransaction)
        {
            // Same lookup as the range loader, but it takes the first row's TextValue. Data is
            // null and DataState Empty when there is no row. The result is wrapped in
            // TextualAttributeData.
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                var lsAttributes = GetLsAttributeValuesUsingCache(useTransaction);
                // Reset before the lookup so a miss leaves null text and Empty state, not whatever
                // the definition carried.
                attributeData.Data = null;
                attributeData.DataState = DataState.Empty;

                if (lsAttributes.TryGetValue(articleNodeId, out var attrCache))
                {
                    if (attrCache.TryGetValue(attributeData.Id, out var lsAttrValues) && lsAttrValues.Count > 0)
                    {
                        // A NULL TextValue became null when the cache was built, so a row without
                        // text still yields null Data but keeps that row's DataState.
                        attributeData.Data = lsAttrValues[0].TextValue;
                        attributeData.DataState = lsAttrValues[0].DataState;
                    }
                }

                return new TextualAttributeData(attributeData);
            }

            const string sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            using (var attributeResultTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, useTransaction))
            {
                if (attributeResultTable.Rows.Count > 0)
                {
                    // The uncached path casts the column to string directly and takes DataState
                    // from the same first row.
                    attributeData.Data = (string)attributeResultTable.Rows[0]["TextValue"];
                    attributeData.DataState = (DataState)attributeResultTable.Rows[0]["DataState"];
                }
                else
                {
                    attributeData.Data = null;
                    attributeData.DataState = DataState.Empty;
                }

                var textualAttributeData = new TextualAttributeData(attributeData);

                return textualAttributeData;
            }
        }

        private TaggedAttributeData GetTaggedAttributeData(ArticleAttribute attributeData, int articleNodeId,
            bool useTransaction)
        {
            // Returns a TaggedAttributeData whose Data is the boolean read from SingleValue. Data
            // is null and DataState Empty when the article has no row for the attribute.
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                var lsAttributes = GetLsAttributeValuesUsingCache(useTransaction);
                attributeData.Data = null;
                attributeData.DataState = DataState.Empty;

                if (lsAttributes.TryGetValue(articleNodeId, out var attrCache))
                {
                    if (attrCache.TryGetValue(attributeData.Id, out var lsAttrValues) && lsAttrValues.Count > 0)
                    {
                        // Convert.ToBoolean maps a nonzero number to true and 0 to false. A NULL
                        // SingleValue became null in the cache, and Convert.ToBoolean turns null
                        // into false.
                        attributeData.Data = Convert.ToBoolean(lsAttrValues[0].SingleValue);
                        attributeData.DataState = lsAttrValues[0].DataState;
                    }
                }

                return new TaggedAttributeData(attributeData);
            }

            const string sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            using (var attributeResultTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, useTransaction))
            {
                if (attributeResultTable.Rows.Count > 0)
                {
                    // The same conversion is applied to the first matching row of the uncached
                    // query.
                    attributeData.Data = Convert.ToBoolean(attributeResultTable.Rows[0]["SingleValue"]);
                    attributeData.DataState = (DataState)attributeResultTable.Rows[0]["DataState"];
                }
                else
                {
                    attributeData.Data = null;
                    attributeData.DataState = DataState.Empty;
                }

                var taggedAttributeData = new TaggedAttributeData(attributeData);

                return taggedAttributeData;
            }
        }

        private NumericAttributeData GetNumericAttributeData(ArticleAttribute attributeData, int articleNodeId,
            bool useTransaction)
        {
            // Returns a NumericAttributeData. An article with no row for the attribute reads as 0
            // with DataState Empty, not as null.
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                var lsAttributes = GetLsAttributeValuesUsingCache(useTransaction);
                attributeData.Data = 0;
                attributeData.DataState = DataState.Empty;

                if (lsAttributes.TryGetValue(articleNodeId, out var attrCache))
                {
                    if (attrCache.TryGetValue(attributeData.Id, out var lsAttrValues) && lsAttrValues.Count > 0)
                    {
                        // SingleValue is turned into text and parsed with double.TryParse under
                        // the current culture, so a stored 2.5 reads back as 2.5. A NULL value, or
                        // text that fails to parse, leaves Data at 0 but still takes the row's
                        // DataState.
                        if (double.TryParse(lsAttrValues[0].SingleValue?.ToString(), out var doubleData))
                        {
                            attributeData.Data = doubleData;
                        }

                        attributeData.DataState = lsAttrValues[0].DataState;
                    }
                }

                return new NumericAttributeData(attributeData);
            }

            const string sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            using (var attributeResultTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, useTransaction))
            {
                if (attributeResultTable.Rows.Count > 0)
                {
                    // On a parse failure in this uncached branch, Data is not assigned and keeps
                    // whatever it held when passed in. DataState still comes from the row.
                    if (double.TryParse(attributeResultTable.Rows[0]["SingleValue"].ToString(), out var doubleData))
                    {
                        attributeData.Data = doubleData;
                    }

                    attributeData.DataState = (DataState)attributeResultTable.Rows[0]["DataState"];
                }
                else
                {
                    // A missing row gives the same 0 and Empty result as the cached branch.
                    attributeData.Data = 0;
                    attributeData.DataState = DataState.Empty;
                }

                var singleValueNumericData = new NumericAttributeData(attributeData);

                return singleValueNumericData;
            }
        }

        private MultipleDiscreteNumericAttributeData GetMultipleNumericAttributeData(ArticleAttribute attributeData,
            int articleNodeId, bool useTransaction)
        {
            // Returns a MultipleDiscreteNumericAttributeData whose Data is a List<double> of every
            // value row for this article and attribute. An article with no rows gets an empty
            // list, not null.
            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                var lsAttributes = GetLsAttributeValuesUsingCache(useTransaction);
                attributeData.DataState = DataState.Empty;

                var list = new List<double>();
                // The list object is assigned to Data before it is filled, so the values added
                // below show up in Data.
                attributeData.Data = list;

                if (lsAttributes.TryGetValue(articleNodeId, out var attrCache))
                {
                    if (attrCache.TryGetValue(attributeData.Id, out var lsAttrValues))
                    {
                        attributeData.DataState = DataState.Empty;
                        // DataState ends as the state of the last row in the list. A row whose
                        // SingleValue fails to parse is skipped but still sets the state. Example:
                        // rows "1.5" with state A and "x" with state B give Data [1.5] and
                        // DataState B.
                        foreach (var lsAttrVal in lsAttrValues)
                        {
                            if (double.TryParse(lsAttrVal.SingleValue?.ToString(), out var doubleData))
                            {
                                list.Add(doubleData);
                            }
                            attributeData.DataState = lsAttrVal.DataState;
                        }
                    }
                }

                return new MultipleDiscreteNumericAttributeData(attributeData);
            }

            var sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            using (var attributeResultTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, useTransaction))
            {
                var values = new List<double>();
                // Starts as Empty so an article with no rows returns an empty list with DataState
                // Empty.
                attributeData.DataState = DataState.Empty;

                foreach (DataRow row in attributeResultTable.Rows)
                {
                    values.Add(Convert.ToDouble(row["SingleValue"]));
                    attributeData.DataState = (DataState)row["DataState"];
                }

                attributeData.Data = values;

                var multipleNumericAttributeData = new MultipleDiscreteNumericAttributeData(attributeData);

                return multipleNumericAttributeData;
            }
        }

        private void SaveAttributeGroupTranslations(AttributeGroup group, int groupId)
        {
            // Upserts one LS_AttributeGroupText row per translation pair, matched on
            // AttributeGroupID and LanguageID. It neither begins nor ends a transaction and relies
            // on the one SaveAttributeGroups holds. If Translations has the same language twice,
            // the second pass finds the row written by the first and updates it, so the last name
            // wins.
            foreach (var translation in group.Translations)
            {
                var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                cmdParams.Add(new OleDatabaseCommandParameter("[AttributeGroupID:]", System.Data.OleDb.OleDbType.Integer,
                    groupId));
                cmdParams.Add(new OleDatabaseCommandParameter("[LanguageID:]", System.Data.OleDb.OleDbType.Integer,
                    translation.Key));

                const string checkIfAlreadyExists =
                    "SELECT * FROM LS_AttributeGroupText WHERE AttributeGroupID = [AttributeGroupID:] AND LanguageID = [LanguageID:];";
                using (var table = _dba.ExecuteDBQuery(checkIfAlreadyExists, cmdParams, true))
                {
                    string query;

                    // A row for this group and language already exists, so only its DisplayName is
                    // rewritten.
                    if (table.Rows.Count > 0)
                    {
                        query =
                            "UPDATE LS_AttributeGroupText SET DisplayName = [DisplayName:] WHERE AttributeGroupID = [AttributeGroupID:] AND LanguageID = [LanguageID:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[DisplayName:]",
                            System.Data.OleDb.OleDbType.VarWChar, translation.Value));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeGroupID:]",
                            System.Data.OleDb.OleDbType.Integer, groupId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[LanguageID:]",
                            System.Data.OleDb.OleDbType.Integer, translation.Key));
                    }
                    else
                    {
                        // No row for this group and language yet, so a new one is inserted with
                        // all three columns.
                        query =
                            "INSERT INTO LS_AttributeGroupText(AttributeGroupID, LanguageID, DisplayName) VALUES ([AttributeGroupID:], [LanguageID:], [DisplayName:]);";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeGroupID:]",
                            System.Data.OleDb.OleDbType.Integer, groupId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[LanguageID:]",
                            System.Data.OleDb.OleDbType.Integer, translation.Key));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DisplayName:]",
                            System.Data.OleDb.OleDbType.VarWChar, translation.Value));
                    }

                    _dba.ExecuteDBNonQuery(query, cmdParams, true);
                }
            }
        }

        private void SaveAttributes(AttributeGroup group, int groupId)
        {
            // Upserts each attribute of the group in LS_Attribute by ReplicationID, then saves its
            // details and translations. Top-level attributes are stored with ParentID 0. Their
            // details are stored with the parent attribute's Id as ParentID.
            foreach (var attribute in group.Attributes)
            {
                var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationID:]", System.Data.OleDb.OleDbType.VarWChar,
                    attribute.ReplicationId));
                // checkParams keeps the ReplicationID-only collection, because cmdParams is
                // reassigned below. The same collection serves the re-check after the write.
                var checkParams = cmdParams;

                const string checkIfAlreadyExists =
                    "SELECT * FROM LS_Attribute WHERE ReplicationID = [ReplicationID:]";

                using (var table = _dba.ExecuteDBQuery(checkIfAlreadyExists, checkParams, true))
                {
                    string query;

                    // For an existing attribute, InternalName, group, type and keywords are
                    // overwritten, ParentID is reset to 0, and the stored AttributeID is kept.
                    if (table.Rows.Count > 0)
                    {
                        query =
                            "UPDATE LS_Attribute SET InternalName = [InternalName:], AttributeGroupID = [AttributeGroupID:], ParentID = 0, AttributeType = [AttributeType:], DataMiningKeywords = [DataMiningKeywords:] WHERE ReplicationID = [ReplicationID:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[InternalName:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.LocalizedDisplayName));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeGroupID:]",
                            System.Data.OleDb.OleDbType.Integer, groupId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeType:]",
                            System.Data.OleDb.OleDbType.Integer, (int)attribute.Type));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataMiningKeywords:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.DataMiningKeywords));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationID:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.ReplicationId));
                    }
                    else
                    {
                        // A new attribute is inserted with the caller-supplied attribute.Id as
                        // AttributeID, so the Id must be set beforehand.
                        query =
                            "INSERT INTO LS_Attribute(AttributeID, InternalName, AttributeGroupID, ReplicationID, ParentID, AttributeType, DataMiningKeywords) VALUES ([AttributeID:], [InternalName:], [AttributeGroupID:], [ReplicationID:], 0, [AttributeType:], [DataMiningKeywords:]);";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.Id));
                        cmdParams.Add(new OleDatabaseCommandParameter("[InternalName:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.LocalizedDisplayName));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeGroupID:]",
                            System.Data.OleDb.OleDbType.Integer, groupId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationID:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.ReplicationId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeType:]",
                            System.Data.OleDb.OleDbType.Integer, (int)attribute.Type));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataMiningKeywords:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.DataMiningKeywords));
                    }

                    _dba.ExecuteDBNonQuery(query, cmdParams, true);


                    // The row is looked up again after the write. Details and translations are
                    // saved only when it is found, and both use attribute.Id rather than an id
                    // read back from the row.
                    using (var newAttributeTable = _dba.ExecuteDBQuery(checkIfAlreadyExists, checkParams, true))
                    {
                        if (newAttributeTable.Rows.Count > 0)
                        {
                            int attributeId = attribute.Id;
                            SaveAttributeDetails(attribute, groupId, attributeId);
                            SaveAttributeTranslations(attribute, attributeId);
                        }
                    }
                }
            }
        }

        private void SaveAttributeDetails(ArticleAttribute attribute, int groupId, int parentId)
        {
            // Upserts each detail of an attribute as its own LS_Attribute row, with ParentID set
            // to parentId and the parent attribute's DataMiningKeywords stored for it, then writes
            // the detail's translations. A detail's own details are not visited, so the hierarchy
            // written here is one level deep.
            const string checkIfAlreadyExists = "SELECT * FROM LS_Attribute WHERE ReplicationID = [ReplicationID:]";

            foreach (var detail in attribute.Details)
            {
                var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationID:]", System.Data.OleDb.OleDbType.VarWChar,
                    detail.ReplicationId));
                // Kept aside because cmdParams is replaced below, and reused for the re-check
                // after the write.
                var checkParams = cmdParams;

                using (var table = _dba.ExecuteDBQuery(checkIfAlreadyExists, checkParams, true))
                {
                    string query;

                    // For an existing detail the row is rewritten with the current group, parent,
                    // type and the parent's keywords.
                    if (table.Rows.Count > 0)
                    {
                        query =
                            $"UPDATE LS_Attribute SET InternalName = [InternalName:], AttributeGroupID = [AttributeGroupID:], ParentID = [ParentID:], AttributeType = [AttributeType:], DataMiningKeywords = [DataMiningKeywords:] WHERE ReplicationID = [ReplicationId:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[InternalName:]",
                            System.Data.OleDb.OleDbType.VarWChar, detail.LocalizedDisplayName));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeGroupID:]",
                            System.Data.OleDb.OleDbType.VarWChar, groupId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ParentID:]", System.Data.OleDb.OleDbType.VarWChar,
                            parentId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeType:]",
                            System.Data.OleDb.OleDbType.VarWChar, (int)detail.Type));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataMiningKeywords:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.DataMiningKeywords));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationId:]",
                            System.Data.OleDb.OleDbType.VarWChar, detail.ReplicationId));
                    }
                    else
                    {
                        // A new detail takes the caller-supplied detail.Id as its AttributeId.
                        query =
                            $"INSERT INTO LS_Attribute(AttributeId, InternalName, AttributeGroupID, ReplicationID, ParentID, AttributeType, DataMiningKeywords) VALUES ([AttributeId:], [InternalName:], [AttributeGroupID:], [ReplicationId:], [ParentID:], [AttributeType:], [DataMiningKeywords:]);";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeId:]",
                            System.Data.OleDb.OleDbType.VarWChar, detail.Id));
                        cmdParams.Add(new OleDatabaseCommandParameter("[InternalName:]",
                            System.Data.OleDb.OleDbType.VarWChar, detail.LocalizedDisplayName));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeGroupID:]",
                            System.Data.OleDb.OleDbType.VarWChar, groupId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ReplicationId:]",
                            System.Data.OleDb.OleDbType.VarWChar, detail.ReplicationId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ParentID:]", System.Data.OleDb.OleDbType.VarWChar,
                            parentId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeType:]",
                            System.Data.OleDb.OleDbType.VarWChar, (int)detail.Type));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataMiningKeywords:]",
                            System.Data.OleDb.OleDbType.VarWChar, attribute.DataMiningKeywords));
                    }

                    _dba.ExecuteDBNonQuery(query, cmdParams, true);

                    // Translations are saved only when the detail row can be found after the
                    // write, keyed by detail.Id.
                    using (var newAttributeTable = _dba.ExecuteDBQuery(checkIfAlreadyExists, checkParams, true))
                    {
                        if (newAttributeTable.Rows.Count > 0)
                        {
                            var attributeId = detail.Id;
                            SaveAttributeTranslations(detail, attributeId);
                        }
                    }
                }
            }
        }

        private void SaveAttributeTranslations(ArticleAttribute attribute, int attributeId)
        {
            // Upserts one LS_AttributeText row per translation pair, matched on AttributeID and
            // LanguageID. It relies on the caller's transaction. A repeated language key updates
            // the row the earlier pair inserted, so the last name wins.
            foreach (var translation in attribute.Translations)
            {
                const string checkExists =
                    "SELECT * FROM LS_AttributeText WHERE AttributeID = [AttributeID:] AND LanguageID = [LanguageID:];";
                var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

                cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                    attributeId));
                cmdParams.Add(new OleDatabaseCommandParameter("[LanguageID:]", System.Data.OleDb.OleDbType.Integer,
                    translation.Key));

                using (var table = _dba.ExecuteDBQuery(checkExists, cmdParams, true))
                {
                    string query;

                    // An existing text for this attribute and language gets a new DisplayName.
                    if (table.Rows.Count > 0)
                    {
                        query =
                            "UPDATE LS_AttributeText SET DisplayName = [DisplayName:] WHERE AttributeID = [AttributeID:] AND LanguageID = [LanguageID:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[DisplayName:]",
                            System.Data.OleDb.OleDbType.VarWChar, translation.Value));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.VarWChar, attributeId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[LanguageID:]",
                            System.Data.OleDb.OleDbType.Integer, translation.Key));
                    }
                    else
                    {
                        // Otherwise a new text row is inserted for the pair.
                        query =
                            "INSERT INTO LS_AttributeText(AttributeID, LanguageID, DisplayName) VALUES ([AttributeID:], [LanguageID:], [DisplayName:]);";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.VarWChar, attributeId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[LanguageID:]",
                            System.Data.OleDb.OleDbType.Integer, translation.Key));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DisplayName:]",
                            System.Data.OleDb.OleDbType.VarWChar, translation.Value));
                    }

                    _dba.ExecuteDBNonQuery(query, cmdParams, true);
                }
            }
        }

        private void Dispose(bool disposing)
        {
            // Acts only when called from Dispose and the connection is not Closed. It tries to
            // roll back any open transaction, which leaves the connection open when it succeeds.
            // If the rollback throws, the exception is swallowed and the connection is closed
            // instead.
            if (disposing && _dba.State != ConnectionState.Closed)
            {
                try
                {
                    _dba.RollBackTransaction();
                }
                catch
                {
                    _dba.CloseDBConnection();
                }
            }
        }

        private void SaveTaggedAttributeData(TaggedAttributeData attributeData, int articleNodeId)
        {
            // A tag is stored as the presence of a row. A tagged attribute whose state is not
            // Empty gets a row with SingleValue 1. An untagged or Empty one has its existing row
            // deleted, and if it has none, nothing is written.
            _dba.BeginTransaction();

            const string sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            using (var table = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                var exists = table.Rows.Count > 0;

                string query;
                // Convert.ToInt32 of a bool gives 1 for true and 0 for false. Only 1 reaches the
                // UPDATE or INSERT, because false always takes the delete or the early return.
                var value = Convert.ToInt32(attributeData.IsTagged);

                if (exists)
                {
                    // An existing row is removed when the attribute is untagged or its state is
                    // Empty, so clearing the flag and clearing the state both delete the row.
                    if (!attributeData.IsTagged || attributeData.DataState == DataState.Empty)
                    {
                        query = $"DELETE FROM LS_AttributeValues WHERE AttributeID = {attributeData.Id} AND ArticleNodeId = {articleNodeId};";
                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]",
                            System.Data.OleDb.OleDbType.Integer, articleNodeId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                    else
                    {
                        // Otherwise the existing row is rewritten with the value, state and
                        // data-mining fields, matched on article and attribute.
                        query =
                            "UPDATE LS_AttributeValues SET SingleValue = [SingleValue:], DataState = [DataState:], IsDataMined = [IsDataMined:], DataMinerVersion = [DataMinerVersion:] WHERE ArticleNodeId = [ArticleNodeId:] AND AttributeID = [AttributeID:];";
                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]",
                            System.Data.OleDb.OleDbType.Integer, value));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]",
                            System.Data.OleDb.OleDbType.Integer, (int)attributeData.DataState));
                        cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.IsDataMined ? 1 : 0));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.DataMinerVersion));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]",
                            System.Data.OleDb.OleDbType.Integer, articleNodeId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                }
                else
                {
                    // There is no row and none is needed, so the transaction is ended and the
                    // method returns without writing.
                    if (!attributeData.IsTagged || attributeData.DataState == DataState.Empty)
                    {
                        _dba.EndTransaction();
                        return;
                    }

                    query =
                        "INSERT INTO LS_AttributeValues (ArticleNodeId, AttributeID, SingleValue, DataState, IsDataMined, DataMinerVersion) VALUES ([ArticleNodeId:],[AttributeID:],[SingleValue:],[DataState:],[IsDataMined:],[DataMinerVersion:]);";
                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]",
                        System.Data.OleDb.OleDbType.Integer, articleNodeId));
                    cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.Id));
                    cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]", System.Data.OleDb.OleDbType.Integer,
                        value));
                    cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]", System.Data.OleDb.OleDbType.Integer,
                        (int)attributeData.DataState));
                    cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.IsDataMined ? 1 : 0));
                    cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]",
                        System.Data.OleDb.OleDbType.Integer, attributeData.DataMinerVersion));
                }

                // Runs the DELETE, UPDATE or INSERT chosen above inside the transaction begun at
                // the start, then ends it.
                _dba.ExecuteDBNonQuery(query, cmdParams, true);

                _dba.EndTransaction();
            }
        }

        private void SaveNumericAttributeData(NumericAttributeData attributeData, int articleNodeId)
        {
            // Upserts the single numeric value of one attribute for one article, with Empty state
            // meaning no row. Existing row and Empty: DELETE. Existing row and any other state:
            // UPDATE. No row and Empty: no write. No row and any other state: INSERT.
            _dba.BeginTransaction();

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            const string retrievalQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            using (var table = _dba.ExecuteDBQuery(retrievalQuery, cmdParams, true))
            {
                var exists = table.Rows.Count > 0;

                // Value is read once and bound as an OLE DB Double in both the UPDATE and the
                // INSERT.
                var value = attributeData.Value;

                string query;
                if (exists)
                {
                    if (attributeData.DataState == DataState.Empty)
                    {
                        query = $"DELETE FROM LS_AttributeValues WHERE AttributeID = {attributeData.Id} AND ArticleNodeId = {articleNodeId};";
                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]",
                            System.Data.OleDb.OleDbType.Integer, articleNodeId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                    else
                    {
                        query =
                            $"UPDATE LS_AttributeValues SET SingleValue = [SingleValue:], DataState = [DataState:], IsDataMined = [IsDataMined:], DataMinerVersion = [DataMinerVersion:] WHERE ArticleNodeId = [ArticleNodeId:] AND AttributeID = [AttributeID:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]", System.Data.OleDb.OleDbType.Double,
                            value));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]", System.Data.OleDb.OleDbType.Integer,
                            (int)attributeData.DataState));
                        cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.IsDataMined ? 1 : 0));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.DataMinerVersion));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]",
                            System.Data.OleDb.OleDbType.Integer, articleNodeId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                }
                else
                {
                    // An Empty value with nothing stored needs no write, so the transaction is
                    // ended and the method returns.
                    if (attributeData.DataState == DataState.Empty)
                    {
                        _dba.EndTransaction();
                        return;
                    }

                    query =
                        $"INSERT INTO LS_AttributeValues (ArticleNodeId, AttributeID, SingleValue, DataState, IsDataMined, DataMinerVersion) VALUES ([ArticleNodeId:], [AttributeID:], [SingleValue:], [DataState:], [IsDataMined:], [DataMinerVersion:]);";

                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]",
                        System.Data.OleDb.OleDbType.Integer, articleNodeId));
                    cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.Id));
                    cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]", System.Data.OleDb.OleDbType.Double,
                        value));
                    cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]", System.Data.OleDb.OleDbType.Integer,
                        (int)attributeData.DataState));
                    cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.IsDataMined ? 1 : 0));
                    cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]",
                        System.Data.OleDb.OleDbType.Integer, attributeData.DataMinerVersion));
                }

                // Runs the chosen statement and ends the transaction begun at the start of the
                // method.
                _dba.ExecuteDBNonQuery(query, cmdParams, true);

                _dba.EndTransaction();
            }
        }

        private void SaveMultipleDiscreteNumericAttributeData(MultipleDiscreteNumericAttributeData attributeData,
            int articleNodeId)
        {
            // Replaces rather than upserts. Every value row for the article and attribute is
            // deleted, then one row is inserted per value, each with the same DataState,
            // IsDataMined and DataMinerVersion. An empty Values list leaves the article with no
            // rows for this attribute, and DataState does not stop the inserts.
            _dba.BeginTransaction();

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            const string removeOldEntries =
                "DELETE FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            // The delete and all the inserts run in the transaction begun above, ended only after
            // the last insert.
            _dba.ExecuteDBNonQuery(removeOldEntries, cmdParams, true);

            foreach (var value in attributeData.Values)
            {
                // Each value is stored as VarWChar text formatted with the invariant culture, so
                // 2.5 is written as "2.5" under any machine locale, never "2,5".
                var parsedValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                    articleNodeId));
                cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                    attributeData.Id));
                cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]", System.Data.OleDb.OleDbType.VarWChar,
                    parsedValue));
                cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]", System.Data.OleDb.OleDbType.Integer,
                    (int)attributeData.DataState));
                cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]", System.Data.OleDb.OleDbType.Integer,
                    attributeData.IsDataMined ? 1 : 0));
                cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]",
                    System.Data.OleDb.OleDbType.Integer, attributeData.DataMinerVersion));

                _dba.ExecuteDBNonQuery(
                    "INSERT INTO LS_AttributeValues (ArticleNodeId, AttributeID, SingleValue, DataState, IsDataMined, DataMinerVersion) VALUES ([ArticleNodeId:], [AttributeID:], [SingleValue:], [DataState:], [IsDataMined:], [DataMinerVersion:]);",
                    cmdParams, true);
            }

            _dba.EndTransaction();
        }

        private void SaveNumericRangeAttributeData(NumericRangeAttributeData attributeData, int articleNodeId)
        {
            // Stores a min/max pair in one row, following the same Empty-means-no-row choice as
            // the numeric saver.
            RangeValue range = attributeData.Value;

            // Reversed bounds are swapped before anything is written. For example, Min 10 and Max
            // 2 are stored as 2..10.
            if (range.Min > range.Max)
            {
                (range.Min, range.Max) = (range.Max, range.Min);
            }

            _dba.BeginTransaction();

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            const string sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            using (var table = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                var exists = table.Rows.Count > 0;

                // These invariant-culture strings are used only to build the INSERT text below.
                // The UPDATE binds range.Min and range.Max as Double parameters.
                var minVal = Convert.ToString(range.Min, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                var maxVal = Convert.ToString(range.Max, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                string query;
                if (exists)
                {
                    if (attributeData.DataState == DataState.Empty)
                    {
                        query = $"DELETE FROM LS_AttributeValues WHERE AttributeID = {attributeData.Id} AND ArticleNodeId = {articleNodeId};";
                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]",
                            System.Data.OleDb.OleDbType.Integer, articleNodeId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                    else
                    {
                        // The UPDATE rewrites both bounds together with the state and data-mining
                        // fields.
                        query =
                            "UPDATE LS_AttributeValues SET MinValue = [MinValue:], MaxValue = [MaxValue:], DataState = [DataState:], IsDataMined = [IsDataMined:], DataMinerVersion = [DataMinerVersion:] WHERE ArticleNodeID = [ArticleNodeID:] AND AttributeID = [AttributeID:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[MinValue:]", System.Data.OleDb.OleDbType.Double,
                            range.Min));
                        cmdParams.Add(new OleDatabaseCommandParameter("[MaxValue:]", System.Data.OleDb.OleDbType.Double,
                            range.Max));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]", System.Data.OleDb.OleDbType.Integer,
                            (int)attributeData.DataState));
                        cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.IsDataMined ? 1 : 0));
                        cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.DataMinerVersion));
                        cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeID:]",
                            System.Data.OleDb.OleDbType.Integer, articleNodeId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                }
                else
                {
                    // An Empty range with no stored row needs no write, so the method ends the
                    // transaction and returns.
                    if (attributeData.DataState == DataState.Empty)
                    {
                        _dba.EndTransaction();
                        return;
                    }

                    // The INSERT text is built with string.Format from the invariant-culture
                    // strings, so a Min of 1.5 appears in the SQL as 1.5 whatever the locale. The
                    // integer ids, DataState, the 1/0 IsDataMined flag and DataMinerVersion are
                    // formatted in as numbers.
                    query =
                        string.Format(
                            "INSERT INTO LS_AttributeValues (ArticleNodeId, AttributeID, MinValue, MaxValue, DataState, IsDataMined, DataMinerVersion) VALUES ({0},{1},{2},{3},{4},{5},{6});",
                            articleNodeId, attributeData.Id, minVal, maxVal, (int)attributeData.DataState,
                            attributeData.IsDataMined ? 1 : 0, attributeData.DataMinerVersion);

                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]",
                        System.Data.OleDb.OleDbType.Integer, articleNodeId));
                    cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.Id));
                    cmdParams.Add(new OleDatabaseCommandParameter("[MinValue:]", System.Data.OleDb.OleDbType.Double,
                        range.Min));
                    cmdParams.Add(new OleDatabaseCommandParameter("[MaxValue:]", System.Data.OleDb.OleDbType.Double,
                        range.Max));
                    cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]", System.Data.OleDb.OleDbType.Integer,
                        (int)attributeData.DataState));
                    cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.IsDataMined ? 1 : 0));
                    cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]",
                        System.Data.OleDb.OleDbType.Integer, attributeData.DataMinerVersion));
                }

                // Runs the chosen statement and ends the transaction begun earlier.
                _dba.ExecuteDBNonQuery(query, cmdParams, true);

                _dba.EndTransaction();
            }
        }

        private void SaveTextualAttributeData(TextualAttributeData attributeData, int articleNodeId)
        {
            // Always deletes any existing text row for the article and attribute first, then
            // inserts a new one only when Value is non-empty. Unlike the tagged, numeric and range
            // savers, DataState has no say in whether a row is kept.
            _dba.BeginTransaction();

            const string sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            using (var table = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                if (table.Rows.Count > 0)
                {
                    var query = "DELETE FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:] ;";
                    // Reuses the SELECT's parameter collection, which holds exactly the
                    // AttributeID and ArticleNodeId the DELETE needs.
                    _dba.ExecuteDBNonQuery(query, cmdParams, true);
                }

                // A null or empty string leaves the article with no text row for this attribute.
                if (string.IsNullOrEmpty(attributeData.Value))
                {
                    _dba.EndTransaction();
                    return;
                }

                cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                    articleNodeId));
                cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                    attributeData.Id));
                cmdParams.Add(new OleDatabaseCommandParameter("[TextValue:]", System.Data.OleDb.OleDbType.VarWChar,
                    attributeData.Value));
                cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]", System.Data.OleDb.OleDbType.Integer,
                    (int)attributeData.DataState));
                cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]", System.Data.OleDb.OleDbType.Integer,
                    attributeData.IsDataMined ? 1 : 0));
                cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]", System.Data.OleDb.OleDbType.Integer,
                    attributeData.DataMinerVersion));

                // The new row carries the text with its state and data-mining fields. MinValue,
                // MaxValue and SingleValue are not set.
                _dba.ExecuteDBNonQuery(
                    "INSERT INTO LS_AttributeValues (ArticleNodeId, AttributeID, TextValue, DataState, IsDataMined, DataMinerVersion) VALUES ([ArticleNodeId:],[AttributeID:],[TextValue:],[DataState:],[IsDataMined:],[DataMinerVersion:]);",
                    cmdParams, true);

                _dba.EndTransaction();
            }
        }

        public DataState GetAttributeDateState(ArticleAttribute attribute, int articleNodeId)
        {
            // Reads the stored DataState of the first value row for one article and attribute,
            // straight from the database and not from the cache. It returns Empty when no row
            // exists.
            _dba.BeginTransaction();

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attribute.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));

            const string sqlQuery =
                "SELECT * FROM LS_AttributeValues WHERE AttributeID = [AttributeID:] AND ArticleNodeId = [ArticleNodeId:];";

            using (var attrDataTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                // The transaction is ended before the rows are read. The query result is already
                // held in the returned table.
                _dba.EndTransaction();

                if (attrDataTable.Rows.Count == 0)
                {
                    return DataState.Empty;
                }

                return (DataState)attrDataTable.Rows[0]["DataState"];
            }
        }

        public List<ArticleAttribute> GetAttributeList()
        {
            // Lists every attribute definition without values, loading each by ReplicationID
            // through the single-argument overload. With caching on each lookup comes from the
            // definition map. Otherwise each lookup costs two queries.
            var attributeList = new List<ArticleAttribute>();

            const string sqlQuery = "SELECT * FROM LS_Attribute;";

            using (var attrDataTable = _dba.ExecuteDBQuery(sqlQuery, null, true))
            {
                foreach (DataRow row in attrDataTable.Rows)
                {
                    attributeList.Add(GetLocalizedAttributeInitData(row["ReplicationId"].ToString()));
                }

                return attributeList;
            }
        }

        public List<ArticleAttribute> GetAttributeList(int articleId)
        {
            // Convenience overload that always asks for the queries to run in a transaction.
            return GetAttributeList(articleId, true);
        }

        public List<ArticleAttribute> GetAttributeList(int articleId, bool useTransaction)
        {
            // Lists every defined attribute with its value for articleId, whether or not the
            // article has one. Attributes without a value row come back with their type's empty
            // value and DataState Empty.
            var attributeList = new List<ArticleAttribute>();

            const string sqlQuery = "SELECT * FROM LS_Attribute;";

            using (var attrDataTable = _dba.ExecuteDBQuery(sqlQuery, null, useTransaction))
            {
                foreach (DataRow row in attrDataTable.Rows)
                {
                    attributeList.Add(GetLocalizedAttributeInitData(row["ReplicationId"].ToString(), articleId,
                        useTransaction));
                }

                return attributeList;
            }
        }

        public List<ArticleAttribute> GetAttributesByArticleId(int articleId)
        {
            // Convenience overload that always asks for the queries to run in a transaction.
            return GetAttributesByArticleId(articleId, true);
        }

        public List<ArticleAttribute> GetAttributesByArticleId(int articleId, bool useTransaction)
        {
            // Returns only the attributes that have at least one value row for the article. With
            // caching on, the list is stored under "ls_attrs_" plus the article id (for article
            // 42, "ls_attrs_42"), and later calls return that same list instance.
            var cacheKey = "ls_attrs_" + articleId;

            var repoStorage = _dba.Locator.Resolve<RepositoryStorage>();
            if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
            {
                if (repoStorage.ObjectCache.TryGetItem(cacheKey, out var result))
                {
                    var attrs = (List<ArticleAttribute>)result;
                    repoStorage.ObjectCacheStats[0]++;
                    return attrs;
                }
            }

            var attributeList = new List<ArticleAttribute>();
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer, articleId));

            // The inner join yields one row per value row, so an attribute with three value rows,
            // such as a multiple-numeric one, appears three times in the list.
            const string query =
                "SELECT a.*, v.ArticleNodeID FROM LS_Attribute AS a INNER JOIN LS_AttributeValues AS v ON " +
                "a.AttributeID = v.AttributeID WHERE v.ArticleNodeID = [ArticleNodeId:];";

            using (var attrDataTable = _dba.ExecuteDBQuery(query, cmdParams, useTransaction))
            {
                foreach (DataRow row in attrDataTable.Rows)
                {
                    // Each joined row is turned into a full attribute with its value by the
                    // per-article loader, which looks the definition up again by ReplicationID.
                    attributeList.Add(GetLocalizedAttributeInitData(row["ReplicationId"].ToString(), articleId,
                        useTransaction));
                }

                if (repoStorage.UseCatalogueCache && repoStorage.UseLsAttributeCache)
                {
                    repoStorage.ObjectCache.Add(cacheKey, attributeList);
                    repoStorage.ObjectCacheStats[1]++;
                }

                return attributeList;
            }
        }

        public void CopyAttributes(int oldArticleId, int newArticleId)
        {
            // Copies every value row of oldArticleId to newArticleId, column by column and
            // including NULLs. It does not check for rows the new article already has. It begins
            // no transaction of its own, but each statement is passed useTransaction true.
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                oldArticleId));

            const string sqlQuery = "SELECT * FROM LS_AttributeValues WHERE ArticleNodeID = [ArticleNodeID:]";

            using (var sourceData = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                // Copy these values
                foreach (DataRow row in sourceData.Rows)
                {
                    var query =
                        "INSERT INTO LS_AttributeValues (ArticleNodeId, AttributeID, TextValue, MinValue, MaxValue, SingleValue, DataState, IsDataMined, DataMinerVersion) VALUES ([ArticleNodeId:],[AttributeID:],[TextValue:],[MinValue:],[MaxValue:],[SingleValue:],[DataState:],[IsDataMined:],[DataMinerVersion:]);";

                    // Builds a fresh parameter set per source row. Only ArticleNodeId changes;
                    // every other column is taken from the source row as is.
                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                        newArticleId));
                    cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                        row["AttributeID"]));
                    cmdParams.Add(new OleDatabaseCommandParameter("[TextValue:]", System.Data.OleDb.OleDbType.VarWChar,
                        row["TextValue"]));
                    cmdParams.Add(new OleDatabaseCommandParameter("[MinValue:]", System.Data.OleDb.OleDbType.Double,
                        row["MinValue"]));
                    cmdParams.Add(new OleDatabaseCommandParameter("[MaxValue:]", System.Data.OleDb.OleDbType.Double,
                        row["MaxValue"]));
                    cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]", System.Data.OleDb.OleDbType.Double,
                        row["SingleValue"]));
                    cmdParams.Add(new OleDatabaseCommandParameter("[DataState:]", System.Data.OleDb.OleDbType.Integer,
                        row["DataState"]));
                    cmdParams.Add(new OleDatabaseCommandParameter("[IsDataMined:]", System.Data.OleDb.OleDbType.Integer,
                        row["IsDataMined"]));
                    cmdParams.Add(new OleDatabaseCommandParameter("[DataMinerVersion:]",
                        System.Data.OleDb.OleDbType.Integer, row["DataMinerVersion"]));
                    _dba.ExecuteDBNonQuery(query, cmdParams, true);
                }
            }
        }

        public void DeleteAttributes(int articleNodeId)
        {
            DeleteAttributes(articleNodeId, true);
        }

        public void DeleteAttributes(int articleNodeId, bool useTransaction)
        {
            // Removes every value row of the article in one statement. Attribute definitions and
            // template values are not touched.
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", System.Data.OleDb.OleDbType.Integer,
                articleNodeId));
            _dba.ExecuteDBNonQuery("DELETE FROM LS_AttributeValues WHERE ArticleNodeID = [ArticleNodeId:]",
                cmdParams, useTransaction);
        }

        public AttributeTemplate CreateTemplate()
        {
            // Inserts a template with an empty name and reads its generated key with SELECT
            // @@IDENTITY. Both statements run in one transaction on the same connection, which
            // @@IDENTITY needs because it returns the last identity generated on that connection.
            _dba.BeginTransaction();
            var query = "INSERT INTO LS_AttributeTemplate (Name) values ('');";
            _dba.ExecuteDBNonQuery(query, null, true);

            using (var addedTemplateTable = _dba.ExecuteDBQuery("SELECT @@IDENTITY;", null, true))
            {
                // The new key comes back as the first column of the first row and is cast to int
                // before the transaction is ended.
                int id = (int)addedTemplateTable.Rows[0][0];
                _dba.EndTransaction();

                return new AttributeTemplate(id);
            }
        }

        /// <summary>
        /// Get a key value list with the template Ids and names
        /// </summary>
        public Dictionary<int, string> GetTemplateHeaderList()
        {
            var headers = new Dictionary<int, string>();

            const string query = "SELECT * FROM LS_AttributeTemplate;";
            // The read runs inside its own transaction, which is ended once every row has been
            // copied into the dictionary.
            _dba.BeginTransaction();
            using (var dTable = _dba.ExecuteDBQuery(query, null, true))
            {
                foreach (var row in dTable.Rows.Cast<DataRow>())
                {
                    var id = (int)row["TemplateId"];
                    string name = row["Name"].ToString();
                    // Dictionary.Add throws ArgumentException if the table ever returns the same
                    // TemplateId twice.
                    headers.Add(id, name);
                }

                _dba.EndTransaction();
                return headers;
            }
        }

        /// <summary>
        /// Get the template name and id of a specific template
        /// </summary>
        public KeyValuePair<int, string> GetTemplateHeader(int id)
        {
            // The integer id is formatted into the SQL text, so no parameter collection is passed.
            var sqlQuery = $"SELECT * FROM LS_AttributeTemplate WHERE TemplateId = {id};";

            using (var result = _dba.ExecuteDBQuery(sqlQuery, null, true))
            {
                // Rows[0] throws IndexOutOfRangeException when no template has this id, so
                // LoadTemplate fails the same way for an unknown id.
                var headerRow = result.Rows[0];
                var templateId = (int)headerRow["TemplateId"];
                var templateName = headerRow["Name"].ToString();

                return new KeyValuePair<int, string>(templateId, templateName);
            }
        }

        /// <summary>
        /// Load a complete template
        /// </summary>
        public AttributeTemplate LoadTemplate(int id)
        {
            // Builds the template from its header and marks it Saved. It then adds every defined
            // attribute, each with the value this template stores for it or its type's empty value
            // when it has none.
            var templateHeader = GetTemplateHeader(id);

            var template = new AttributeTemplate(templateHeader.Key)
            {
                Name = templateHeader.Value,
                Saved = true
            };

            const string query = "SELECT * FROM LS_Attribute;";

            using (var attributeDataTable = _dba.ExecuteDBQuery(query, null, true))
            {
                foreach (DataRow attributeRow in attributeDataTable.Rows)
                {
                    var articleAttribute = GetLocalizedAttributeInitData(attributeRow["ReplicationId"].ToString());
                    // Range is handled before the switch, and the switch covers the other four
                    // types. A type outside all five is added as a plain definition.
                    if (articleAttribute.Type == AttributeType.Range)
                    {
                        articleAttribute = GetRangeAttributeTemplateData(articleAttribute, template.Id);
                    }
                    else
                    {
                        switch (articleAttribute.Type)
                        {
                            case AttributeType.Tagged:
                                articleAttribute = GetTaggedAttributeTemplateData(articleAttribute, template.Id);
                                break;
                            case AttributeType.Numeric:
                                articleAttribute = GetNumericAttributeTemplateData(articleAttribute, template.Id);
                                break;
                            case AttributeType.MultipleNumeric:
                                articleAttribute =
                                    GetMultipleNumericAttributeTemplateData(articleAttribute, template.Id);
                                break;
                            case AttributeType.String:
                                articleAttribute = GetTextualAttributeTemplateData(articleAttribute, template.Id);
                                break;
                        }
                    }

                    // The readers set DataState to ConfirmedChange whenever a template row exists.
                    // AssignTemplate therefore writes those values instead of skipping them as
                    // Unchanged.
                    template.Attributes.Add(articleAttribute);
                }

                return template;
            }
        }

        private ArticleAttribute GetTextualAttributeTemplateData(ArticleAttribute attribute, int templateId)
        {
            // Reads the template's text for one attribute from the first matching
            // LS_AttributeTemplateValues row and marks it ConfirmedChange. With no row, Data is
            // null and DataState Empty.
            const string sqlQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attribute.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            using (var attributeDataTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                if (attributeDataTable.Rows.Count > 0)
                {
                    attribute.Data = (string)attributeDataTable.Rows[0]["TextValue"];
                    attribute.DataState = DataState.ConfirmedChange;
                }
                else
                {
                    attribute.Data = null;
                    attribute.DataState = DataState.Empty;
                }

                var attributeData = new TextualAttributeData(attribute);

                return attributeData;
            }
        }

        private ArticleAttribute GetMultipleNumericAttributeTemplateData(ArticleAttribute attribute, int templateId)
        {
            // Every template row for the attribute adds one value, and any row at all sets
            // DataState to ConfirmedChange. No rows give an empty list with DataState Empty.
            var sqlQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attribute.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            using (var attributeDataTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                var values = new List<double>();
                attribute.DataState = DataState.Empty;

                foreach (DataRow row in attributeDataTable.Rows)
                {
                    values.Add(Convert.ToDouble(row["SingleValue"]));
                    attribute.DataState = DataState.ConfirmedChange;
                }

                attribute.Data = values;

                var attributeData = new MultipleDiscreteNumericAttributeData(attribute);

                return attributeData;
            }
        }

        private ArticleAttribute GetNumericAttributeTemplateData(ArticleAttribute attribute, int templateId)
        {
            var sqlQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attribute.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            using (var attributeDataTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                if (attributeDataTable.Rows.Count > 0)
                {
                    attribute.Data = Convert.ToDouble(attributeDataTable.Rows[0]["SingleValue"]);
                    attribute.DataState = DataState.ConfirmedChange;
                }
                else
                {
                    attribute.Data = 0;
                    attribute.DataState = DataState.Empty;
                }

                var attributeData = new NumericAttributeData(attribute);

                return attributeData;
            }
        }

        private ArticleAttribute GetTaggedAttributeTemplateData(ArticleAttribute attribute, int templateId)
        {
            // The tag is read through Convert.ToBoolean, which maps nonzero to true. Because the
            // template tagged saver keeps rows only for tagged attributes, a row present normally
            // means true.
            const string sqlQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attribute.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            using (var attributeDataTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                if (attributeDataTable.Rows.Count > 0)
                {
                    attribute.Data = Convert.ToBoolean(attributeDataTable.Rows[0]["SingleValue"]);
                    attribute.DataState = DataState.ConfirmedChange;
                }
                else
                {
                    attribute.Data = null;
                    attribute.DataState = DataState.Empty;
                }

                var attributeData = new TaggedAttributeData(attribute);

                return attributeData;
            }
        }

        private ArticleAttribute GetRangeAttributeTemplateData(ArticleAttribute attribute, int templateId)
        {
            // Reads min and max from the first matching row. Unlike the other template readers, it
            // returns the attribute itself rather than a typed NumericRangeAttributeData wrapper.
            const string sqlQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("AttributeID:", System.Data.OleDb.OleDbType.Integer,
                attribute.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("TemplateId:", System.Data.OleDb.OleDbType.Integer,
                templateId));

            using (var attributeDataTable = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                if (attributeDataTable.Rows.Count > 0)
                {
                    RangeValue range = new RangeValue();
                    range.Min = Convert.ToDouble(attributeDataTable.Rows[0]["MinValue"]);
                    range.Max = Convert.ToDouble(attributeDataTable.Rows[0]["MaxValue"]);

                    attribute.Data = range;
                    attribute.DataState = DataState.ConfirmedChange;
                }
                else
                {
                    attribute.Data = null;
                    attribute.DataState = DataState.Empty;
                }

                return attribute;
            }
        }

        /// <summary>
        /// Store a complete template
        /// </summary>
        public void SaveTemplate(AttributeTemplate template)
        {
            // Renames the template, storing a null Name as an empty string, in its own short
            // transaction. It then saves each attribute's template value, and every saver opens
            // its own transaction.
            const string query = "Update LS_AttributeTemplate SET Name = [Name:] WHERE TemplateID = [TemplateID:];";

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[Name:]", System.Data.OleDb.OleDbType.VarWChar,
                template.Name ?? string.Empty));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateID:]", System.Data.OleDb.OleDbType.Integer,
                template.Id));

            _dba.BeginTransaction();
            _dba.ExecuteDBNonQuery(query, cmdParams, true);
            _dba.EndTransaction();

            foreach (var attributeData in template.Attributes)
            {
                SaveAttributeTemplateData(attributeData, template.Id);
            }
        }

        /// <summary>
        /// Delete stored template
        /// </summary>
        public void DeleteTemplate(AttributeTemplate template)
        {
            DeleteTemplate(template.Id);
        }

        public void DeleteTemplate(int id)
        {
            // Value rows are deleted before the header row, inside one transaction. The id is
            // formatted into both statements.
            var query1 = $"DELETE FROM LS_AttributeTemplate WHERE TemplateID={id};";
            var query2 = $"DELETE FROM LS_AttributeTemplateValues WHERE TemplateID={id};";

            _dba.BeginTransaction();
            _dba.ExecuteDBNonQuery(query2, null, true);
            _dba.ExecuteDBNonQuery(query1, null, true);
            _dba.EndTransaction();
        }

        public bool SaveAttributeTemplateData(ArticleAttribute attribute, int templateId)
        {
            // Same dispatch as SaveAttributeData, but with no Unchanged check, so every attribute
            // of a known type is written to or cleared from the template. Unknown types return
            // false.
            switch (attribute.Type)
            {
                case AttributeType.Tagged:
                    {
                        var taggedAttributeData = new TaggedAttributeData(attribute);
                        SaveTaggedAttributeTemplateData(taggedAttributeData, templateId);
                        break;
                    }

                case AttributeType.Numeric:
                    {
                        var numericAttributeData = new NumericAttributeData(attribute);
                        SaveNumericAttributeTemplateData(numericAttributeData, templateId);
                        break;
                    }

                case AttributeType.MultipleNumeric:
                    {
                        var multipleDiscreteNumericAttributeData = new MultipleDiscreteNumericAttributeData(attribute);
                        SaveMultipleDiscreteNumericAttributeTemplateData(multipleDiscreteNumericAttributeData, templateId);
                        break;
                    }

                case AttributeType.Range:
                    {
                        var numericRangeAttributeData = new NumericRangeAttributeData(attribute);
                        SaveNumericRangeAttributeTemplateData(numericRangeAttributeData, templateId);
                        break;
                    }

                case AttributeType.String:
                    {
                        var textualAttributeData = new TextualAttributeData(attribute);
                        SaveTextualAttributeTemplateData(textualAttributeData, templateId);
                        break;
                    }

                default:
                    return false;
            }

            return true;
        }

        private void SaveTextualAttributeTemplateData(TextualAttributeData attributeData, int templateId)
        {
            // Deletes any stored template text for the attribute, then inserts a new row only when
            // Value is non-empty. Only TextValue is kept: templates carry no state or data-mining
            // fields.
            _dba.BeginTransaction();

            const string sqlQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            using (var table = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                if (table.Rows.Count > 0)
                {
                    var query =
                        "DELETE FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:] ;";
                    _dba.ExecuteDBNonQuery(query, cmdParams, true);
                }

                // An empty or null text leaves the template with no row for this attribute.
                if (string.IsNullOrEmpty(attributeData.Value))
                {
                    _dba.EndTransaction();
                    return;
                }

                cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                    templateId));
                cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                    attributeData.Id));
                cmdParams.Add(new OleDatabaseCommandParameter("[TextValue:]", System.Data.OleDb.OleDbType.VarWChar,
                    attributeData.Value));
                _dba.ExecuteDBNonQuery(
                    "INSERT INTO LS_AttributeTemplateValues (TemplateId, AttributeID, TextValue) VALUES ([TemplateId:],[AttributeID:],[TextValue:]);",
                    cmdParams, true);

                _dba.EndTransaction();
            }
        }

        private void SaveNumericAttributeTemplateData(NumericAttributeData attributeData, int templateId)
        {
            // Upserts one numeric template value. Empty state means no row, following the same
            // delete/update/insert choice as the per-article numeric saver, but only SingleValue
            // is stored.
            _dba.BeginTransaction();

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            const string retrievalQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";
            using (var table = _dba.ExecuteDBQuery(retrievalQuery, cmdParams, true))
            {
                var exists = table.Rows.Count > 0;

                var value = attributeData.Value;

                string query;
                if (exists)
                {
                    if (attributeData.DataState == DataState.Empty)
                    {
                        query =
                            "DELETE FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";
                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]",
                            System.Data.OleDb.OleDbType.Integer, templateId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                    else
                    {
                        query =
                            "UPDATE LS_AttributeTemplateValues SET SingleValue = [SingleValue:] WHERE TemplateId = [TemplateId:] " +
                            "AND AttributeID = [AttributeID:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]",
                            System.Data.OleDb.OleDbType.Double, value));
                        cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]",
                            System.Data.OleDb.OleDbType.Integer, templateId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                }
                else
                {
                    // There is no row and the value is Empty, so the transaction is ended without
                    // a write.
                    if (attributeData.DataState == DataState.Empty)
                    {
                        _dba.EndTransaction();
                        return;
                    }

                    query =
                        "INSERT INTO LS_AttributeTemplateValues (TemplateId, AttributeID, SingleValue) VALUES " +
                        "([TemplateId:], [AttributeID:], [SingleValue:]);";

                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                        templateId));
                    cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.Id));
                    cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]", System.Data.OleDb.OleDbType.Double,
                        value));
                }

                _dba.ExecuteDBNonQuery(query, cmdParams, true);

                _dba.EndTransaction();
            }
        }

        private void SaveNumericRangeAttributeTemplateData(NumericRangeAttributeData attributeData, int templateId)
        {
            // Range version for templates. Reversed bounds are swapped first, so Min 10 and Max 2
            // are saved as 2..10, and Empty state means no row.
            RangeValue range = attributeData.Value;

            if (range.Min > range.Max)
            {
                (range.Min, range.Max) = (range.Max, range.Min);
            }

            _dba.BeginTransaction();

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            const string sqlQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            using (var table = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                var exists = table.Rows.Count > 0;

                var minVal = Convert.ToString(range.Min, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                var maxVal = Convert.ToString(range.Max, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                string query;
                if (exists)
                {
                    if (attributeData.DataState == DataState.Empty)
                    {
                        query =
                            "DELETE FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";
                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]",
                            System.Data.OleDb.OleDbType.Integer, templateId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                    else
                    {
                        query =
                            "UPDATE LS_AttributeTemplateValues SET MinValue = [MinValue:], MaxValue = [MaxValue:] WHERE TemplateId = [TemplateId:] "
                            + " AND AttributeID = [AttributeID:] ;";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[MinValue:]", System.Data.OleDb.OleDbType.Double,
                            range.Min));
                        cmdParams.Add(new OleDatabaseCommandParameter("[MaxValue:]", System.Data.OleDb.OleDbType.Double,
                            range.Max));
                        cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]",
                            System.Data.OleDb.OleDbType.Integer, templateId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                }
                else
                {
                    if (attributeData.DataState == DataState.Empty)
                    {
                        _dba.EndTransaction();
                        return;
                    }

                    // The INSERT text is built from invariant-culture strings, so decimal
                    // separators are always dots. The parameter collection built below it holds
                    // the same values.
                    query =
                        string.Format(
                            "INSERT INTO LS_AttributeTemplateValues (TemplateId, AttributeID, MinValue, MaxValue) " +
                            "VALUES ({0},{1},{2},{3});", templateId, attributeData.Id, minVal, maxVal);

                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                        templateId));
                    cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.Id));
                    cmdParams.Add(new OleDatabaseCommandParameter("[MinValue:]", System.Data.OleDb.OleDbType.Double,
                        range.Min));
                    cmdParams.Add(new OleDatabaseCommandParameter("[MaxValue:]", System.Data.OleDb.OleDbType.Double,
                        range.Max));
                }

                _dba.ExecuteDBNonQuery(query, cmdParams, true);

                _dba.EndTransaction();
            }
        }

        private void SaveMultipleDiscreteNumericAttributeTemplateData(
            MultipleDiscreteNumericAttributeData attributeData, int templateId)
        {
            // Deletes every template row for the attribute, then inserts one invariant-culture
            // text row per value, but only when DataState is not Empty. An Empty attribute or an
            // empty Values list therefore clears the template's entries for it.
            _dba.BeginTransaction();

            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            const string removeOldEntries =
                "DELETE FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";
            _dba.ExecuteDBNonQuery(removeOldEntries, cmdParams, true);

            foreach (var value in attributeData.Values)
            {
                if (attributeData.DataState != DataState.Empty)
                {
                    var parsedValue =
                        Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                        templateId));
                    cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.Id));
                    cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]", System.Data.OleDb.OleDbType.VarWChar,
                        parsedValue));

                    _dba.ExecuteDBNonQuery(
                        "INSERT INTO LS_AttributeTemplateValues (TemplateId, AttributeID, SingleValue) VALUES ([TemplateId:], [AttributeID:], [SingleValue:]);",
                        cmdParams, true);
                }
            }

            _dba.EndTransaction();
        }

        private void SaveTaggedAttributeTemplateData(TaggedAttributeData attributeData, int templateId)
        {
            // Keeps a template row only for a tagged attribute whose state is not Empty, with
            // SingleValue 1. An untagged or Empty attribute has its row deleted, or no row
            // written.
            _dba.BeginTransaction();

            const string sqlQuery =
                "SELECT * FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateId = [TemplateId:];";
            var cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                attributeData.Id));
            cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                templateId));

            using (var table = _dba.ExecuteDBQuery(sqlQuery, cmdParams, true))
            {
                var exists = table.Rows.Count > 0;

                string query;
                // Convert.ToInt32(IsTagged) is 1 or 0. Only 1 is ever written, because false
                // always leads to the delete or the early return.
                var value = Convert.ToInt32(attributeData.IsTagged);

                if (exists)
                {
                    if (!attributeData.IsTagged || attributeData.DataState == DataState.Empty)
                    {
                        query =
                            "DELETE FROM LS_AttributeTemplateValues WHERE AttributeID = [AttributeID:] AND TemplateID = [TemplateID:];";
                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]",
                            System.Data.OleDb.OleDbType.Integer, templateId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                    else
                    {
                        query =
                            "UPDATE LS_AttributeTemplateValues SET SingleValue = [SingleValue:] WHERE " +
                            "TemplateID = [TemplateID:] AND AttributeID = [AttributeID:];";

                        cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]",
                            System.Data.OleDb.OleDbType.Integer, value));
                        cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]",
                            System.Data.OleDb.OleDbType.Integer, templateId));
                        cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]",
                            System.Data.OleDb.OleDbType.Integer, attributeData.Id));
                    }
                }
                else
                {
                    // There is no row, and none should exist, so the transaction is ended and the
                    // method returns.
                    if (!attributeData.IsTagged || attributeData.DataState == DataState.Empty)
                    {
                        _dba.EndTransaction();
                        return;
                    }

                    query =
                        "INSERT INTO LS_AttributeTemplateValues (TemplateId, AttributeID, SingleValue) VALUES " +
                        "([TemplateId:],[AttributeID:],[SingleValue:]);";

                    cmdParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    cmdParams.Add(new OleDatabaseCommandParameter("[TemplateId:]", System.Data.OleDb.OleDbType.Integer,
                        templateId));
                    cmdParams.Add(new OleDatabaseCommandParameter("[AttributeID:]", System.Data.OleDb.OleDbType.Integer,
                        attributeData.Id));
                    cmdParams.Add(new OleDatabaseCommandParameter("[SingleValue:]", System.Data.OleDb.OleDbType.Integer,
                        value));
                }

                _dba.ExecuteDBNonQuery(query, cmdParams, true);

                _dba.EndTransaction();
            }
        }

        public void AssignTemplate(AttributeTemplate template, int articleId)
        {
            // Applies a template to an article by passing each template attribute through
            // SaveAttributeData, so the per-article delete/update/insert rules apply. Only
            // attributes whose DataState is Unchanged are skipped.
            foreach (var attributeData in template.Attributes)
            {
                SaveAttributeData(attributeData, articleId);
            }
        }
        
        /// <summary>
        /// One LS_AttributeValues row as held in the value cache. Nullable members record NULL
        /// columns so each loader can tell a missing value from 0.
        /// </summary>
        private sealed class LsAttributeValuesCache
        {
            public int ArticleNodeId { get; set; }
            public int AttributeId { get; set; }
            public string TextValue { get; set; }
            public double? MinValue { get; set; }
            public double? MaxValue { get; set; }
            /// <summary>
            /// Kept as the provider's raw object because the column serves tagged, numeric and
            /// multi-numeric values, and each loader converts it differently.
            /// </summary>
            public object SingleValue { get; set; }
            public DataState DataState { get; set; }
            public bool IsDataMined { get; set; }
            public int DataMinerVersion { get; set; }
        }
    }
}
