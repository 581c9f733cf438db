/*
 * Reads and writes luminaire articles in an OLE DB catalogue. An article is a Node row linked to
 * an Article row, and further linked to language-dependent texts, informations, geometries,
 * mountings, files, groups, design categories and regions. Queries use named placeholders such as
 * [ID:], each matched to a same-named entry in a parameter collection; several methods load a wide
 * joined table and then drop rows in C# by testing bits of the _ArticleStatus value.
 * SaveSimpleLuminaire and GetSimpleLuminaire are the full write and read paths. Both resolve
 * sibling repositories through Locator and share RepositoryStorage, whose TempIdTable is reset
 * before geometries are saved or loaded and is read afterwards to resolve geometry parents.
 * RepositoryStorage also holds the article and status caches and the mode flags that the wrapper
 * loaders set around GetSimpleLuminaire.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Dial;
using Dial.Data.OleDatabases;
using Dial.Security.Cryptography;

using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Repository for article nodes and their Article rows. Each public method takes a bool that it
    /// passes on to ExecuteDBQuery or ExecuteDBNonQuery, choosing per call whether its statements
    /// run inside the repository's open transaction.
    /// </summary>
    class ArticleRepository : DataRepository
    {
        /// <summary>
        /// The DBI handle is handed to DataRepository, which supplies the query, non-query and
        /// transaction helpers used throughout this class.
        /// </summary>
        public ArticleRepository(DBI dbi)
            : base(dbi)
        {
        }

        /// <summary>
        /// Returns true when no Article row carries the given InternalIdentifier, so true means the
        /// identifier is still free and false means at least one row uses it. Only the row count is
        /// tested, so two or twenty duplicates give the same false result.
        /// </summary>
        public bool CheckIdentifier(string identifier, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("Identifier", OleDbType.VarWChar, identifier)
                };

            // The concatenation yields a single SELECT on Article.InternalIdentifier whose WHERE
            // compares against the [Identifier:] placeholder, bound from the parameter named
            // Identifier above rather than pasted into the text.
            string statement = "SELECT " + "Article.InternalIdentifier" + " FROM " + "Article" + " WHERE " + "Article.InternalIdentifier" + "=[" + "Identifier" + ":]";

            using (DataTable result = ExecuteDBQuery(statement, parameters, transaction))
            {
                return (result.Rows.Count <= 0);
            }
        }

        /// <summary>
        /// Returns the ID of the Article table row, not the ID of the article node, for the given
        /// InternalIdentifier, or -1 when no row matches. If several rows share the identifier, the
        /// first row the query returns wins, and the statement has no ORDER BY to fix that order.
        /// </summary>
        public int GetArticleIDByIdentifier(string identifier, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("Identifier", OleDbType.VarWChar, identifier)
                };

            string statement = "SELECT " + "Article.ID" + " FROM " + "Article" + " WHERE " + "Article.InternalIdentifier" + "=[" + "Identifier" + ":]";

            using (DataTable result = ExecuteDBQuery(statement, parameters, transaction))
            {
                if (result.Rows.Count > 0)
                {
                    return Convert.ToInt32(result.Rows[0]["ID"]);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Lists article descriptions in the given language. The join walks from a description text
        /// through its LanguageDependentInfoLink to the owning Node, then through Link to the
        /// Article row, keeping only DialDefined texts of the ArticleDescription type on nodes of
        /// the Articles type. _ArticleStatus is joined with INNER JOIN, so article nodes without a
        /// status row never appear in the result.
        /// </summary>
        public List<Item> GetArticleDescriptionList(int langID, bool transaction)
        {
            List<Item> result = new List<Item>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID),
                    new OleDatabaseCommandParameter("LangDepInfoType", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleDescription),
                    new OleDatabaseCommandParameter("TableName", OleDbType.Integer, (int)TableNames.Article),
                    new OleDatabaseCommandParameter("NodeType", OleDbType.Integer, (int)NodeTypes.Articles)
                    
                };

            string statement = "SELECT LanguageDependentInfo.Content, Article.InternalIdentifier, [_ArticleStatus].ArticleStatusID\n" +
            "FROM _ArticleStatus INNER JOIN ((Link INNER JOIN ((LanguageDependentInfoLink INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) ON Link.ParentID = Node.ID) INNER JOIN Article ON Link.ChildID = Article.ID) ON [_ArticleStatus].ArticleID = Node.ID\n" +
            "WHERE LanguageDependentInfo.LanguageID=[LangID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LangDepInfoType:] AND Link.ChildTableNameID=[TableName:] AND Node.NodeTypeID=[NodeType:]";

            using (DataTable temp = ExecuteDBQuery(statement, parameters, transaction))
            {
                int count = temp.Rows.Count;
                for (int i = 0; i < count; i++)
                {
                    // Archived rows are skipped by a full bit test, (status & Archived) ==
                    // Archived. With a status of 6 and a flag value of 2, 6 & 2 = 2 and the row is
                    // dropped; with a status of 5 the result is 0 and the row stays. A null status
                    // keeps the row.
                    if (temp.Rows[i]["ArticleStatusID"] != DBNull.Value && ((System.Convert.ToUInt64(temp.Rows[i]["ArticleStatusID"]) & (UInt64)ArticleStatus.Archived) == (UInt64)ArticleStatus.Archived))
                    {
                        continue;
                    }
                    // The Item index is the row's position in the query result, not a database ID.
                    // Skipped rows therefore leave gaps: if row 1 of rows 0 to 2 is archived, the
                    // items get indexes 0 and 2.
                    int index = i;
                    // These are direct string casts, so a null InternalIdentifier or Content
                    // coming back as DBNull throws InvalidCastException and aborts the whole list.
                    string internalIdentifier = (string)temp.Rows[i]["InternalIdentifier"];
                    string content = (string)temp.Rows[i]["Content"];
                    result.Add(new Item(index, internalIdentifier, content));
                }
                return result;
            }
        }

        /// <summary>
        /// Looks up the LuminaireTypeInformation row whose MountingType, LumDistType and Shape3D
        /// all equal the given values. Returns -1 when nothing matches; with several matches, the
        /// ID of the first returned row is used.
        /// </summary>
        public int GetLuminaireInfoID(int mountingTypeId, int shape3dId, int lumDistTypeId, bool transaction)
        {
            int info_id = -1;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("MountingTypeID", OleDbType.Integer, mountingTypeId),
                    new OleDatabaseCommandParameter("LumDistTypeID", OleDbType.Integer, lumDistTypeId),
                    new OleDatabaseCommandParameter("Shape3DID", OleDbType.Integer, shape3dId)
                };

            string statement = "SELECT ID FROM LuminaireTypeInformation" + "\n" +
            "WHERE MountingType=[MountingTypeID:] AND LumDistType=[LumDistTypeID:] AND Shape3D=[Shape3DID:]";

            using (DataTable result = ExecuteDBQuery(statement, parameters, transaction))
            {
                if (result.Rows.Count > 0)
                {
                    info_id = Convert.ToInt32(result.Rows[0]["ID"]);
                }
                return info_id;
            }
        }

        /// <summary>
        /// Returns one row per article node with its InternalIdentifier, name text and number text,
        /// all restricted to DialDefined=1 and LanguageID 0. Because the WHERE clause filters
        /// columns of the LEFT-joined text tables, a node lacking either text drops out just as
        /// with inner joins. A node with several matching links or texts appears in several rows.
        /// The caller owns the returned DataTable and must dispose it.
        /// </summary>
        public DataTable GetLuminaireTable(bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Articles),
                    new OleDatabaseCommandParameter("LangDepInfoTypeID", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleName),
                    new OleDatabaseCommandParameter("LangDepInfoTypeIDNum", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleNumber)
                };

            string statement = "SELECT Node.ID AS ArticleNodeID, Article.InternalIdentifier, LanguageDependentInfo.[Content], LanguageDependentInfoNum.[Content] AS ArticleNumber\n" +
            "FROM ((((Node LEFT JOIN (LanguageDependentInfo RIGHT JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) LEFT JOIN Link ON Node.ID = Link.ParentID) LEFT JOIN Article ON Link.ChildID = Article.ID) LEFT JOIN LanguageDependentInfoLink AS LanguageDependentInfoLinkNum ON Node.ID = LanguageDependentInfoLinkNum.ParentID) LEFT JOIN LanguageDependentInfo AS LanguageDependentInfoNum ON LanguageDependentInfoLinkNum.ChildID = LanguageDependentInfoNum.ID\n" +
            "WHERE Node.NodeTypeID=[NodeTypeID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LangDepInfoTypeID:] AND LanguageDependentInfo.LanguageID=0 AND LanguageDependentInfoNum.DialDefined=1 AND LanguageDependentInfoNum.LanguageID=0 AND LanguageDependentInfoNum.LanguageDependentInfoTypeID=[LangDepInfoTypeIDNum:]";

            return ExecuteDBQuery(statement, parameters, transaction);
        }

        /// <summary>
        /// Same columns and filters as the parameterless overload, further limited to the node IDs
        /// in the list through an IN clause that is built as text.
        /// </summary>
        public DataTable GetLuminaireTable(List<int> articleNodeIDs, bool transaction)
        {
            // An empty list gets -1 added so the IN clause below is never written as "( )". The
            // element is added to the caller's own list object, so the caller sees the list grow.
            if (articleNodeIDs.Count == 0)
            {
                articleNodeIDs.Add(-1);
            }

            // Trace for [5, 12]: the builder holds "( 5, 12, ", TrimEnd strips the trailing comma
            // and space to "( 5, 12", and appending " )" gives "( 5, 12 )". Only int values reach
            // this text, each written through int.ToString.
            StringBuilder sb = new StringBuilder("( ");
            foreach (int idx in articleNodeIDs)
            {
                sb.Append(idx.ToString() + ", ");
            }

            string idxPart = sb.ToString();
            idxPart = idxPart.TrimEnd(new char[] { ',', ' ' });
            idxPart = idxPart + " )";

            string statement = "SELECT Node.ID AS ArticleNodeID, Article.InternalIdentifier, LanguageDependentInfo.[Content], LanguageDependentInfoNum.[Content] AS ArticleNumber\n" +
                "FROM ((((Node LEFT JOIN (LanguageDependentInfo RIGHT JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) LEFT JOIN Link ON Node.ID = Link.ParentID) LEFT JOIN Article ON Link.ChildID = Article.ID) LEFT JOIN LanguageDependentInfoLink AS LanguageDependentInfoLinkNum ON Node.ID = LanguageDependentInfoLinkNum.ParentID) LEFT JOIN LanguageDependentInfo AS LanguageDependentInfoNum ON LanguageDependentInfoLinkNum.ChildID = LanguageDependentInfoNum.ID\n" +
                "WHERE Node.NodeTypeID=[NodeTypeID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LangDepInfoTypeID:] AND LanguageDependentInfo.LanguageID=0 AND LanguageDependentInfoNum.DialDefined=1 AND LanguageDependentInfoNum.LanguageID=0 AND LanguageDependentInfoNum.LanguageDependentInfoTypeID=[LangDepInfoTypeIDNum:] AND Node.ID IN " + idxPart;

            // The parameters can be created after the statement text, since only their names link
            // them to the [NodeTypeID:], [LangDepInfoTypeID:] and [LangDepInfoTypeIDNum:]
            // placeholders.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Articles),
                    new OleDatabaseCommandParameter("LangDepInfoTypeID", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleName),
                    new OleDatabaseCommandParameter("LangDepInfoTypeIDNum", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleNumber)
                };

            return ExecuteDBQuery(statement, parameters, transaction);
        }

        /// <summary>
        /// Gives every node of type 0 that has no linked DialDefined information of type 25 a new
        /// information created by StructureRepository.CreateUpdateGuid, and links the node to it.
        /// Both ID lists are read outside the transaction; only the writes are transactional.
        /// Returns UpdateDone after a committed run. When no node is missing one, no transaction is
        /// opened and the initial UnhandledException value is returned unchanged.
        /// </summary>
        public LoggingEvent SetMissingArticleUpdateGuids()
        {
            LoggingEvent result = LoggingEvent.UnhandledException;

            var articleIdsInCatalog = GetAllArticleIds(false);
            var articlesIdsFound = GetArticleIdsWithUpdateGuid(false).ToList();
            // Except is a set difference, so duplicates from the join collapse. With catalogue IDs
            // {3, 4, 7} and found IDs {4, 4}, the missing list is {3, 7}.
            var articlesIdsMissing = articleIdsInCatalog.Except(articlesIdsFound).ToList();

            if (articlesIdsMissing.Any())
            {
                BeginTransaction();
                try
                {
                    AddUpdateGuidsToNodeIds(articlesIdsMissing, true);
                    EndTransaction();
                    result = LoggingEvent.UpdateDone;
                }
                catch
                {
                    // Any failure in the batch undoes every information and link written so far
                    // and rethrows. A partial run therefore never leaves some nodes updated and
                    // others not.
                    RollBackTransaction();
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// For each node, an information is created and saved, and a false result from
        /// SaveInformation throws, which makes the caller roll back the whole batch. Only after a
        /// successful save is the node linked as parent to newInformation.ID.
        /// </summary>
        private void AddUpdateGuidsToNodeIds(IEnumerable<int> nodeIdsWithoutUpdateGuid, bool useTransaction)
        {
            var structureRepo = Locator.Resolve<StructureRepository>();
            // A null sequence returns without writing anything, and an empty sequence loops zero
            // times. The StructureRepository is resolved before this check either way.
            if (nodeIdsWithoutUpdateGuid == null)
            {
                return;
            }
            foreach (var currentNodeIdWithoutGuid in nodeIdsWithoutUpdateGuid)
            {
                var newInformation = structureRepo.CreateUpdateGuid(useTransaction);
                if (!structureRepo.SaveInformation(newInformation, useTransaction))
                {
                    throw new Exception("Failed to save new UpdateGUID.");
                }
                structureRepo.CreateLink(currentNodeIdWithoutGuid, TableNames.Node, newInformation.ID, TableNames.Information);
            }
        }

        /// <summary>
        /// Collects IDs of type 0 nodes that are the parent in an InformationLink to a DialDefined
        /// information of type 25. A node with several such links appears once per link; the
        /// caller's Except removes those repeats.
        /// </summary>
        private IEnumerable<int> GetArticleIdsWithUpdateGuid(bool useTransaction)
        {
            var result = new List<int>();
            string statement = "SELECT Node.ID FROM Node INNER JOIN (Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID) ON Node.ID = InformationLink.ParentID" + " " +
            "WHERE (((Information.[DialDefined])=1) AND ((Information.[InformationTypeID])=25) AND ((Node.[NodeTypeID])=0));";
            using (var table = ExecuteDBQuery(statement, null, useTransaction))
            {
                foreach (DataRow dataRow in table.Rows)
                {
                    result.Add(Convert.ToInt32(dataRow[0]));
                }
                return result;
            }
        }

        /// <summary>
        /// All node IDs with NodeTypeID 0, read by column position 0 and returned in whatever order
        /// the database yields them.
        /// </summary>
        private IEnumerable<int> GetAllArticleIds(bool useTransaction)
        {
            var result = new List<int>();
            string statement = "SELECT ID FROM Node WHERE NodeTypeID=0";
            using (var table = ExecuteDBQuery(statement, null, useTransaction))
            {
                foreach (DataRow dataRow in table.Rows)
                {
                    result.Add(Convert.ToInt32(dataRow[0]));
                }
                return result;
            }
        }

        /// <summary>
        /// This saves an article and returns its node ID. With newNode true, it creates the node,
        /// the Article row and all links. With newNode false, it rewrites the links of the existing
        /// node given by luminaire.ID. Any exception thrown inside either branch after the
        /// transaction is opened rolls it back and is rethrown.
        /// </summary>
        public int SaveSimpleLuminaire(Article luminaire, bool newNode)
        {
            // Sibling repositories are resolved once here and reused in both branches, so every
            // write below goes through the same instances and the same transaction flag.
            var repositoryStorage = Locator.Resolve<RepositoryStorage>();
            var lampRepository = Locator.Resolve<LampRepository>();
            var structureRepository = Locator.Resolve<StructureRepository>();
            var lumSearchRepository = Locator.Resolve<LumSearchRepository>();
            var mountingRepository = Locator.Resolve<MountingRepository>();
            var geometryRepository = Locator.Resolve<GeometryRepository>();
            var fileRepository = Locator.Resolve<FileRepository>();
            var groupRepository = Locator.Resolve<GroupRepository>();
            var designCategoryRepository = Locator.Resolve<DesignCategoryRepository>();

            // TempIdTable is reset for this save. Geometry saves made below can add entries to it,
            // and the loops near the end of each branch read those entries whose value is a
            // Geometry.
            repositoryStorage.TempIdTable = new Dictionary<Geometry, object>();

            // Generate a unique update guid;
            if (string.IsNullOrEmpty(luminaire.UpdateGUID))
            {
                // An UpdateGUID already present is kept, so saving the same Article object again
                // does not change its GUID.
                luminaire.UpdateGUID = Guid.NewGuid().ToString();
            }

            // First save lamps. UpdateLamp schedule task i.e. relies on the lamp
            // being in the database before the article is saved.
            foreach (var lamp in luminaire.GetLamps().Where(lampGeometry => lampGeometry.LampData.IsAbsolutePhotometry))
            {
                // A lamp ID of -1 marks a lamp not yet stored, so SaveLamp is told to insert it.
                // Only lamps with absolute photometry are saved here, and this happens before any
                // transaction opens, so these lamps stay stored even if the article save later
                // rolls back.
                var newLamp = lamp.ID == -1;
                lampRepository.SaveLamp(lamp, newLamp);
            }

            if (newNode)
            {
                // From here on, this branch is one transaction. Every exception, including the
                // explicit throws below, reaches the catch, which rolls back and rethrows.
                BeginTransaction();
                try
                {
                foreach (Information info in luminaire.Infos)
                {
                    // Only the first DialDefined information of the UpdateGUID type is examined.
                    // When CheckInformationInDB returns -1, its content is kept; any other result
                    // replaces the content with a freshly generated GUID before
                    // SaveInformationList writes it below.
                    if (info.DialDefined == 1 && info.InformationTypeID == (int)InformationType.UpdateGUID)
                    {
                        if (structureRepository.CheckInformationInDB(info, true) == -1)
                        {
                            break;
                        }

                        info.Content = Guid.NewGuid().ToString();
                        break;
                    }
                }

                // CreateNewNode returns the new node ID or -1. The value is written into
                // luminaire.ID before it is checked, so after a failed creation the object holds
                // -1 while the exception path rolls the transaction back.
                int id = structureRepository.CreateNewNode((int)NodeTypes.Articles, 0, string.Empty, true);
                luminaire.ID = id;
                if (id != -1)
                {
                    // SaveArticleStatus inserts the _ArticleStatus row for the new node here,
                    // since HasArticleStatus finds no row for a node that was just created.
                    SaveArticleStatus(id, luminaire.Status, true);

                    // Node 1 becomes the parent of the new article node. Argument order is parent
                    // first, as in the other CreateLinkIfNotExists calls below, where the article
                    // is the parent of its groups, geometries and files.
                    structureRepository.CreateLinkIfNotExists(1, TableNames.Node, id, TableNames.Node);
                    // Informations and language-dependent texts are written from the luminaire's
                    // own lists. Unlike the update branch, nothing is deleted first, because a new
                    // node has no links yet.
                    structureRepository.SaveInformationList(luminaire, true);
                    structureRepository.SaveLangDepInfoList(luminaire, true);
                    lumSearchRepository.SaveLUMsearchApplicationForArticle(luminaire, true);

                    // Groups and design categories are only linked, never written. An item without
                    // LinkOnly throws, and the whole save rolls back. GetSimpleLuminaire sets
                    // LinkOnly on the groups and design categories it loads, so an article loaded
                    // that way passes this check.
                    foreach (var group in luminaire.Groups)
                    {
                        if (group.LinkOnly)
                        {
                            structureRepository.CreateLinkIfNotExists(id, TableNames.Node, group.ID, TableNames.Node);
                        }
                        else
                        {
                            throw new Exception("Groups should not be saved while luminaire is saved. Groups should be linked");
                        }
                    }

                    foreach (var designCategory in luminaire.DesignCategories)
                    {
                        if (designCategory.LinkOnly)
                        {
                            structureRepository.CreateLinkIfNotExists(id, TableNames.Node, designCategory.ID, TableNames.Node);
                        }
                        else
                        {
                            throw new Exception("Design criteria should not be saved while luminaire is saved. Design criteria should be linked");
                        }
                    }

                    // If we have a new Article-Node, we must save the Article-Information, too
                    luminaire.ArticleInfoID = -1;
                    // Because ArticleInfoID was just set to -1, this branch runs for every new
                    // node. A new Article row is inserted under the next free ID and linked from
                    // the node, even when the object came in with an ArticleInfoID of its own.
                    if (luminaire.ArticleInfoID == -1)
                    {
                        int article_id = structureRepository.GetNextFreeId("Article", true);
                        luminaire.ArticleInfoID = article_id;

                        // TimeStamp and LastModified are passed as text from
                        // GetDateTimeAsOleCompatibleString under DBTimeStamp parameters.
                        // InternalIdentifier goes in without the ShortenString call used in the
                        // update branch.
                        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                        {
                            new OleDatabaseCommandParameter("ID", OleDbType.Integer, article_id),
                            new OleDatabaseCommandParameter("InternalIdentifier", OleDbType.VarWChar, luminaire.InternalIdentifier),
                            new OleDatabaseCommandParameter("TimeStamp", OleDbType.DBTimeStamp, GetDateTimeAsOleCompatibleString(luminaire.TimeStamp)),
                            new OleDatabaseCommandParameter("Manufacturer", OleDbType.VarWChar, luminaire.Manufacturer),
                            new OleDatabaseCommandParameter("LastModified", OleDbType.DBTimeStamp, GetDateTimeAsOleCompatibleString(luminaire.LastModified))
                        };

                        string statement = "INSERT INTO Article" + " " + "(ID, InternalIdentifier, [TimeStamp], Manufacturer, LastModified)" + " " + "VALUES ([ID:], [InternalIdentifier:], [TimeStamp:], [Manufacturer:], [LastModified:])";

                        // Any result other than exactly one affected row counts as a failure. The
                        // throw reaches the catch, which rolls the transaction back.
                        if (ExecuteDBNonQuery(statement, parameters, true) != 1)
                        {
                            throw new Exception("Save Article-Information failed");
                        }
                        structureRepository.CreateLinkIfNotExists(id, TableNames.Node, article_id, TableNames.Article);
                    }

                    // A mounting node is saved through MountingRepository and then linked under
                    // the ID it returns. A null MountingNode or MountingOptionalsNode is skipped
                    // and gets no link.
                    if (luminaire.MountingNode != null)
                    {
                        var mounting_id = mountingRepository.SaveMounting(luminaire.MountingNode, true);
                        structureRepository.CreateLinkIfNotExists(id, TableNames.Node, mounting_id, TableNames.Node);
                    }
                    if (luminaire.MountingOptionalsNode != null)
                    {
                        var mounting_id = mountingRepository.SaveMountingOptionals(luminaire.MountingOptionalsNode, true);
                        structureRepository.CreateLinkIfNotExists(id, TableNames.Node, mounting_id, TableNames.Node);
                    }
                    // A LinkOnly geometry keeps its current ID and is only linked; any other
                    // geometry is saved first and linked under the returned ID. A geo_id of -1,
                    // whether returned by the save or already on a LinkOnly geometry, gets no
                    // link.
                    foreach (var geometry in luminaire.Geometries)
                    {
                        int geo_id = geometry.ID;
                        if (!geometry.LinkOnly)
                        {
                            geo_id = geometryRepository.SaveGeometry(geometry, true);
                        }
                        if (geo_id != -1)
                        {
                            structureRepository.CreateLinkIfNotExists(id, TableNames.Node, geo_id, TableNames.Node);
                        }
                    }
                    // Geometry combinations are always saved and then linked, with no LinkOnly
                    // flag and no check of the returned ID before linking.
                    foreach (var geometryCombi in luminaire.GeometryCombis)
                    {
                        int geo_id = geometryRepository.SaveGeometryCombi(geometryCombi, true);
                        structureRepository.CreateLinkIfNotExists(id, TableNames.Node, geo_id, TableNames.Node);
                    }
                    // Each file's ID is set to -1, the marker used for unsaved items elsewhere in
                    // this method, before SaveFile. The node is then linked to whatever ID
                    // SaveFile returns.
                    foreach (var file in luminaire.Files)
                    {
                        file.ID = -1;
                        int file_id = fileRepository.SaveFile(file, true);
                        structureRepository.CreateLinkIfNotExists(id, TableNames.Node, file_id, TableNames.Node);
                    }
                    // Resolves the parent relations collected during the geometry saves. For each
                    // key whose value is a Geometry, that parent must already have a stored ID; -1
                    // throws NotSupportedException, which rolls everything back. The child's
                    // ParentID information is then rewritten to point at the parent.
                    foreach (var g in repositoryStorage.TempIdTable.Keys)
                    {
                        if (repositoryStorage.TempIdTable[g] != null && repositoryStorage.TempIdTable[g] is Geometry)
                        {
                            int parentID = ((Geometry)repositoryStorage.TempIdTable[g]).ID;
                            if (parentID == -1)
                            {
                                throw new NotSupportedException("ParentID must not be -1");
                            }
                            // The child's informations are reloaded inside the transaction. The
                            // first DialDefined ParentID entry gets ID -1 and the parent's ID as
                            // NumericContent; for a parent saved as 812, NumericContent becomes
                            // 812. When no such entry exists, a new one with the same values is
                            // appended.
                            List<Information> infos = structureRepository.GetInformationList(g.ID, true);
                            bool founddInfo = false;
                            for (int i = 0; i < infos.Count; i++)
                            {
                                if (infos[i].InformationTypeID == (int)InformationType.ParentID && infos[i].DialDefined == 1)
                                {
                                    infos[i].ID = -1;
                                    infos[i].NumericContent = parentID;
                                    founddInfo = true;
                                    break;
                                }
                            }
                            if (!founddInfo)
                            {
                                Information a = new Information() { ID = -1, DialDefined = 1, InformationTypeID = (int)InformationType.ParentID, Content = string.Empty, NumericContent = parentID };
                                infos.Add(a);
                            }
                            g.Infos = infos;
                            // The child's old information links are deleted before
                            // SaveInformationList runs, so the list as modified here replaces them
                            // rather than adding to them.
                            structureRepository.DeleteAllInfoLinks(g.ID, true);
                            structureRepository.SaveInformationList(g, true);
                        }
                    }
                    // Regions are linked last, just before the commit. The method then returns the
                    // new node's ID, which is also stored in luminaire.ID.
                    this.SaveAssignedRegions(id, luminaire.Regions);
                    EndTransaction();

                    return id;
                }
                else
                {
                    // CreateNewNode returned -1. This throw goes to the catch below, which rolls
                    // back and rethrows.
                    throw new Exception("Article-Node-Creation failed");
                }
                }
                catch
                {
                    RollBackTransaction();
                    throw;
                }
            }
            else
            {
                // The update path needs an existing node. A negative ID is rejected before any
                // transaction opens, so nothing needs undoing.
                if (luminaire.ID < 0)
                {
                    throw new Exception("Update failed: Invalid node id " + luminaire.ID);
                }

                // we have to update only if we had an valid node ID
                // and we already have an article if we are in the process of updating
                // so we do not need to create an new Article-Info
                BeginTransaction();
                try
                {
                // Status is written first, through the insert-or-update in SaveArticleStatus. Then
                // LastModified is set to the current UTC time on the Article row that
                // ArticleInfoID names.
                SaveArticleStatus(luminaire.ID, luminaire.Status, true);
                UpdateArticleLastModified(luminaire.ArticleInfoID, true);

                // The update works by delete-then-recreate. Information, language-dependent,
                // group, design-category and node links of the article are removed, and everything
                // the Article object holds is then written or linked again. Because this all
                // happens in one transaction, a failure restores the old links.
                structureRepository.DeleteAllInfoLinks(luminaire.ID, true);
                structureRepository.DeleteAllLangDepInfoLinks(luminaire.ID, true);
                structureRepository.SaveInformationList(luminaire, true);
                structureRepository.SaveLangDepInfoList(luminaire, true);
                groupRepository.DeleteAllGroupLinks(luminaire.ID, true);
                designCategoryRepository.DeleteAllDesignCategorieLinks(luminaire.ID, true);
                structureRepository.DeleteAllNodeLinks(luminaire.ID, true);
                lumSearchRepository.SaveLUMsearchApplicationForArticle(luminaire, true);

                // The same LinkOnly rule as for a new node applies here. Groups and design
                // categories must be linked again because their links were deleted above.
                foreach (var group in luminaire.Groups)
                {
                    if (group.LinkOnly)
                    {
                        structureRepository.CreateLinkIfNotExists(luminaire.ID, TableNames.Node, group.ID, TableNames.Node);
                    }
                    else
                    {
                        throw new Exception("Groups should not be saved while luminaire is saved. Groups should be linked");
                    }
                }


                foreach (var designCategory in luminaire.DesignCategories)
                {
                    if (designCategory.LinkOnly)
                    {
                        structureRepository.CreateLinkIfNotExists(luminaire.ID, TableNames.Node, designCategory.ID, TableNames.Node);
                    }
                    else
                    {
                        throw new Exception("Design criteria should not be saved while luminaire is saved. Design criteria should be linked");
                    }
                }


                // With no Article row known (ArticleInfoID is -1), links of child type 0 are
                // removed, and a new Article row is inserted and linked. Otherwise only
                // InternalIdentifier and Manufacturer of the existing row are updated; its
                // TimeStamp is left as stored.
                if (luminaire.ArticleInfoID == -1)
                {
                    structureRepository.DeleteLinkByChildType(luminaire.ID, 0, true);
                    // Article-Node-Update
                    int article_id = structureRepository.GetNextFreeId("Article", true);
                    luminaire.ArticleInfoID = article_id;

                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, article_id),
                        new OleDatabaseCommandParameter("InternalIdentifier", OleDbType.VarWChar, Helper.ShortenString(luminaire.InternalIdentifier, 255)),
                        new OleDatabaseCommandParameter("TimeStamp", OleDbType.DBTimeStamp, GetDateTimeAsOleCompatibleString(luminaire.TimeStamp)),
                        new OleDatabaseCommandParameter("Manufacturer", OleDbType.VarWChar, luminaire.Manufacturer),
                        new OleDatabaseCommandParameter("LastModified", OleDbType.DBTimeStamp, GetDateTimeAsOleCompatibleString(luminaire.LastModified))
                    };

                    string statement = "INSERT INTO Article" + " " + "(ID, InternalIdentifier, [TimeStamp], Manufacturer, LastModified)" + " " + "VALUES ([ID:], [InternalIdentifier:], [TimeStamp:], [Manufacturer:], [LastModified:])";

                    // Exactly one inserted row is required; anything else throws, and the
                    // transaction rolls back.
                    if (ExecuteDBNonQuery(statement, parameters, true) != 1)
                    {
                        throw new Exception("Save Article-Information failed");
                    }
                    structureRepository.CreateLinkIfNotExists(luminaire.ID, TableNames.Node, article_id, TableNames.Article);
                }
                else
                {
                    // The identifier passes through Helper.ShortenString with a limit of 255, the
                    // same as in the insert above. The parameter order matches the placeholder
                    // order in the UPDATE statement.
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter("InternalIdentifier", OleDbType.VarWChar, Helper.ShortenString(luminaire.InternalIdentifier, 255)),
                        new OleDatabaseCommandParameter("Manufacturer", OleDbType.VarWChar, luminaire.Manufacturer),
                        new OleDatabaseCommandParameter("ID", OleDbType.Integer, luminaire.ArticleInfoID)
                    };

                    string update = "UPDATE Article SET InternalIdentifier=[InternalIdentifier:], Manufacturer=[Manufacturer:] WHERE ID=[ID:]";

                    // An UPDATE that affects anything other than one row throws, for example when
                    // ArticleInfoID names an Article row that no longer exists.
                    if (ExecuteDBNonQuery(update, parameters, true) != 1)
                    {
                        throw new Exception("Update Article-Information failed");
                    }
                }

                // Mountings and geometries follow the same save-then-link rules as in the new-node
                // branch, now linked under luminaire.ID. Their earlier node links were removed by
                // DeleteAllNodeLinks above.
                if (luminaire.MountingNode != null)
                {
                    var mounting_id = mountingRepository.SaveMounting(luminaire.MountingNode, true);
                    structureRepository.CreateLinkIfNotExists(luminaire.ID, TableNames.Node, mounting_id, TableNames.Node);
                }
                if (luminaire.MountingOptionalsNode != null)
                {
                    var mounting_id = mountingRepository.SaveMountingOptionals(luminaire.MountingOptionalsNode, true);
                    structureRepository.CreateLinkIfNotExists(luminaire.ID, TableNames.Node, mounting_id, TableNames.Node);
                }
                foreach (var geometry in luminaire.Geometries)
                {
                    int geo_id = geometry.ID;
                    if (!geometry.LinkOnly)
                    {
                        geo_id = geometryRepository.SaveGeometry(geometry, true);
                    }
                    if (geo_id != -1)
                    {
                        structureRepository.CreateLinkIfNotExists(luminaire.ID, TableNames.Node, geo_id, TableNames.Node);
                    }
                }
                foreach (var geometryCombi in luminaire.GeometryCombis)
                {
                    int geo_id = geometryRepository.SaveGeometryCombi(geometryCombi, true);
                    structureRepository.CreateLinkIfNotExists(luminaire.ID, TableNames.Node, geo_id, TableNames.Node);
                }
                // Files are handed to FileRepository.SaveFileList as a whole, unlike the new-node
                // path, which resets each file ID and links each file itself.
                fileRepository.SaveFileList(luminaire.ID, luminaire.Files, true);
                // Same parent resolution as in the new-node branch. Keys whose value is a Geometry
                // get their ParentID information rewritten to the parent's stored ID, and a parent
                // still at -1 throws and rolls back.
                foreach (var g in repositoryStorage.TempIdTable.Keys)
                {
                    if (repositoryStorage.TempIdTable[g] != null && repositoryStorage.TempIdTable[g] is Geometry)
                    {
                        int parentID = ((Geometry)repositoryStorage.TempIdTable[g]).ID;
                        if (parentID == -1)
                        {
                            throw new NotSupportedException("ParentID must not be -1");
                        }
                        List<Information> infos = structureRepository.GetInformationList(g.ID, true);
                        bool founddInfo = false;
                        for (int i = 0; i < infos.Count; i++)
                        {
                            if (infos[i].InformationTypeID == (int)InformationType.ParentID && infos[i].DialDefined == 1)
                            {
                                infos[i].ID = -1;
                                infos[i].NumericContent = parentID;
                                founddInfo = true;
                                break;
                            }
                        }
                        if (!founddInfo)
                        {
                            Information a = new Information() { ID = -1, DialDefined = 1, InformationTypeID = (int)InformationType.ParentID, Content = string.Empty, NumericContent = parentID };
                            infos.Add(a);
                        }
                        g.Infos = infos;
                        structureRepository.DeleteAllInfoLinks(g.ID, true);
                        structureRepository.SaveInformationList(g, true);
                    }
                }
                // Region links are cleared by child node type and then re-added from
                // luminaire.Regions. A region removed from the object therefore loses its link.
                this.ClearAssignedRegions(luminaire.ID, true);
                this.SaveAssignedRegions(luminaire.ID, luminaire.Regions);
                EndTransaction();
                // Returns the node ID the caller passed in luminaire.ID; the update never changes
                // it.
                return luminaire.ID;
                }
                catch
                {
                    RollBackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Formats with the custom pattern yyyy-MM-dd HH:mm:ss, giving a four-digit year, a 24-hour
        /// clock and no fraction of a second, so sub-second precision is dropped before the value
        /// reaches the database.
        /// </summary>
        private string GetDateTimeAsOleCompatibleString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Removes the article's links to sub-nodes of the Regions node type through
        /// DeleteNodeLinkByChildNodeType, leaving its other node links in place.
        /// </summary>
        private void ClearAssignedRegions(int articleId, bool transaction)
        {
            var structureRepository = Locator.Resolve<StructureRepository>();
            structureRepository.DeleteNodeLinkByChildNodeType(articleId, (int)NodeTypes.Regions, transaction);
        }

        /// <summary>
        /// Links each region by its ID through CreateLinkIfNotExists, so a region that is already
        /// linked is not linked a second time.
        /// </summary>
        private void SaveAssignedRegions(int articleId, List<Region> assignedRegions)
        {
            var structureRepository = Locator.Resolve<StructureRepository>();
            foreach (var region in assignedRegions)
            {
                structureRepository.CreateLinkIfNotExists(articleId, TableNames.Node, region.ID, TableNames.Node);
            }
        }

        /// <summary>
        /// Inserts or updates the article's _ArticleStatus row. HasArticleStatus decides which, and
        /// both it and the write receive the same transaction flag. The write throws unless exactly
        /// one row is affected.
        /// </summary>
        public void SaveArticleStatus(int articleID, int status, bool transaction)
        {
            if (HasArticleStatus(articleID, transaction))
            {
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("ArticleStatusID", OleDbType.Integer, status),
                    new OleDatabaseCommandParameter("ArticleID", OleDbType.Integer, articleID)
                };

                string statement = "UPDATE _ArticleStatus SET ArticleStatusID=[ArticleStatusID:] WHERE ArticleID=[ArticleID:]";

                // If several status rows exist for one article, this UPDATE affects all of them
                // and the count check throws.
                if (ExecuteDBNonQuery(statement, parameters, transaction) != 1)
                {
                    throw new Exception("Save Article-Status-Information failed");
                }
            }
            else
            {
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("ArticleID", OleDbType.Integer, articleID),
                    new OleDatabaseCommandParameter("ArticleStatusID", OleDbType.Integer, status)
                };

                string statement = "INSERT INTO _ArticleStatus" + " " + "(ArticleID, ArticleStatusID)" + " " + "VALUES ([ArticleID:], [ArticleStatusID:])";

                if (ExecuteDBNonQuery(statement, parameters, transaction) != 1)
                {
                    throw new Exception("Save Article-Status-Information failed");
                }
            }
        }

        /// <summary>
        /// Sets LastModified to DateTime.UtcNow, passed as a Date parameter. The affected-row count
        /// is ignored, so an unknown ID changes nothing and raises no error.
        /// </summary>
        public void UpdateArticleLastModified(int articleId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter("LastModified", OleDbType.Date, DateTime.UtcNow),
                new OleDatabaseCommandParameter("ArticleID", OleDbType.Integer, articleId)
            };
            string statement = "UPDATE Article SET LastModified=[LastModified:] WHERE ID=[ArticleID:]";
            ExecuteDBNonQuery(statement, parameters, transaction);
        }

        /// <summary>
        /// Returns the first Article row ID linked from the given node, or 0 when the node has no
        /// Article link.
        /// </summary>
        public int GetArticleInfoId(int articleId, bool transaction)
        {
            var structureRepo = Locator.Resolve<StructureRepository>();
            var result = structureRepo.GetLinksByParentId(articleId, (int)TableNames.Article, transaction);
            return result.Count > 0 ? result[0] : 0;
        }

        /// <summary>
        /// Reverse of GetArticleInfoId: returns the first node that links to the given Article row,
        /// or 0 when none does.
        /// </summary>
        public int GetArticleNodeId(int articleInfoId, bool transaction)
        {
            var structureRepo = Locator.Resolve<StructureRepository>();
            var result = structureRepo.GetLinksByChildId(articleInfoId, (int)TableNames.Article, transaction);
            return result.Count > 0 ? result[0] : 0;
        }

        /// <summary>
        /// True when at least one _ArticleStatus row exists for the ID. SaveArticleStatus relies on
        /// this to choose between UPDATE and INSERT.
        /// </summary>
        public bool HasArticleStatus(int articleID, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("ArticleID", OleDbType.Integer, articleID)
                };

            string statement = "SELECT [_ArticleStatus].ArticleStatusID FROM _ArticleStatus" + "\n" +
            "WHERE [_ArticleStatus].ArticleID=[ArticleID:]";

            using (DataTable table = ExecuteDBQuery(statement, parameters, transaction))
            {
                return (table.Rows.Count > 0);
            }
        }

        /// <summary>
        /// With both cache flags set, the answer comes from the whole-table dictionary, and a
        /// missing ID gives 0, the same value the query path gives when no row exists. Otherwise a
        /// single query is run. There, Convert.ToInt32 throws on a null ArticleStatusID, whereas
        /// the cached dictionary simply omits such rows.
        /// </summary>
        public int GetArticleStatus(int articleID, bool transaction)
        {
            var resourceStorage = Locator.Resolve<RepositoryStorage>();
            if (resourceStorage.UseCatalogueCache && resourceStorage.UseArticleStatusCache)
            {
                int status;
                if (GetArticleStatusUsingCache(transaction).TryGetValue(articleID, out status))
                {
                    return status;
                }
                return 0;
            }

            int result = 0;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("ArticleID", OleDbType.Integer, articleID)
                };

            string statement = "SELECT [_ArticleStatus].ArticleStatusID FROM _ArticleStatus" + "\n" +
            "WHERE [_ArticleStatus].ArticleID=[ArticleID:]";

            using (DataTable table = ExecuteDBQuery(statement, parameters, transaction))
            {
                if (table.Rows.Count > 0)
                {
                    result = System.Convert.ToInt32(table.Rows[0]["ArticleStatusID"]);
                }
                return result;
            }
        }

        /// <summary>
        /// Loads every status row into a dictionary keyed by ArticleID. With UseCatalogueCache on,
        /// the first call stores it under "ArticleStatus", and later calls return that same
        /// instance. ObjectCacheStats[0] counts cache hits and ObjectCacheStats[1] counts loads
        /// that were stored.
        /// </summary>
        public Dictionary<int, int> GetArticleStatusUsingCache(bool transaction)
        {
            var resourceStorage = Locator.Resolve<RepositoryStorage>();
            object cachedArticleStatus;
            if (resourceStorage.UseCatalogueCache && resourceStorage.ObjectCache.TryGetItem("ArticleStatus", out cachedArticleStatus))
            {
                var articleStatusDictionary = ((Dictionary<int, int>)cachedArticleStatus);
                resourceStorage.ObjectCacheStats[0]++;
                return articleStatusDictionary;
            }

            string statement = "SELECT [_ArticleStatus].ArticleStatusID, [_ArticleStatus].ArticleID FROM _ArticleStatus";

            using (DataTable table = ExecuteDBQuery(statement, null, transaction))
            {
                var articleStatusDictionary = new Dictionary<int, int>(table.Rows.Count);
                foreach (DataRow x in table.Rows)
                {
                    var statusField = x["ArticleStatusID"];
                    if (statusField != DBNull.Value)
                    {
                        var idField = x["ArticleID"];
                        if (idField != DBNull.Value)
                        {
                            var articleId = Convert.ToInt32(idField);
                            var articleStatus = Convert.ToInt32(statusField);
                            // Rows with a null ID or status are skipped, and the first row for
                            // each ArticleID wins. Rows (7, 2) then (7, 5) leave article 7 mapped
                            // to status 2.
                            if (!articleStatusDictionary.ContainsKey(articleId))
                            {
                                articleStatusDictionary[articleId] = articleStatus;
                            }
                        }
                    }
                }
                // When the catalogue cache is off, the dictionary is rebuilt on every call and
                // never stored.
                if (resourceStorage.UseCatalogueCache)
                {
                    resourceStorage.ObjectCache.Add("ArticleStatus", articleStatusDictionary);
                    resourceStorage.ObjectCacheStats[1]++;
                }
                return articleStatusDictionary;
            }
        }

        /// <summary>
        /// Returns every article node whose status contains all bits of articleStatus. Nodes with
        /// no status row come back from the LEFT JOIN with a null status and are skipped. Each Item
        /// holds the node ID, an empty string and the status as ulong.
        /// </summary>
        public List<Item> GetArticlesByStatus(ArticleStatus articleStatus, bool transaction)
        {
            List<Item> result = new List<Item>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("NodeType", OleDbType.Integer, (int)NodeTypes.Articles)
                };

            string statement = "SELECT Node.ID, [_ArticleStatus].ArticleStatusID\n" +
            "FROM Node LEFT JOIN _ArticleStatus ON Node.ID = [_ArticleStatus].ArticleID\n" +
            "WHERE Node.NodeTypeID=[NodeType:]";

            using (DataTable table = ExecuteDBQuery(statement, parameters, transaction))
            {
                foreach (DataRow r in table.Rows)
                {
                    // Full bit test: with a status of 7 and a flag value of 5, 7 & 5 = 5 and the
                    // node is kept; with a status of 3, 3 & 5 = 1 and the node is skipped. A flag
                    // value of 0 matches every non-null status.
                    if (r[1] != DBNull.Value && ((System.Convert.ToUInt64(r[1]) & (ulong)articleStatus) == (ulong)articleStatus))
                    {
                        Item item = new Item(System.Convert.ToInt32(r[0]),
                            string.Empty, System.Convert.ToUInt64(r[1]));
                        result.Add(item);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the name and number table filtered in memory to rows whose status contains all
        /// bits of articleStatus. Rows without a status row are removed. The caller owns the
        /// returned table.
        /// </summary>
        public DataTable GetLuminaireTableByStatus(ArticleStatus articleStatus, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Articles),
                    new OleDatabaseCommandParameter("LangDepInfoTypeID", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleName),
                    new OleDatabaseCommandParameter("LangDepInfoTypeIDNum", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleNumber)
                };

            string statement = "SELECT Node.ID AS ArticleNodeID, Article.InternalIdentifier, LanguageDependentInfo.Content, LanguageDependentInfoNum.Content AS ArticleNumber, [_ArticleStatus].ArticleStatusID\n" +
            "FROM (((((Node LEFT JOIN (LanguageDependentInfo RIGHT JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) LEFT JOIN Link ON Node.ID = Link.ParentID) LEFT JOIN Article ON Link.ChildID = Article.ID) LEFT JOIN LanguageDependentInfoLink AS LanguageDependentInfoLinkNum ON Node.ID = LanguageDependentInfoLinkNum.ParentID) LEFT JOIN LanguageDependentInfo AS LanguageDependentInfoNum ON LanguageDependentInfoLinkNum.ChildID = LanguageDependentInfoNum.ID) LEFT JOIN _ArticleStatus ON Node.ID = [_ArticleStatus].ArticleID\n" +
            "WHERE Node.NodeTypeID=[NodeTypeID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LangDepInfoTypeID:] AND LanguageDependentInfo.LanguageID=0 AND LanguageDependentInfoNum.DialDefined=1 AND LanguageDependentInfoNum.LanguageID=0 AND LanguageDependentInfoNum.LanguageDependentInfoTypeID=[LangDepInfoTypeIDNum:]";

            DataTable result = ExecuteDBQuery(statement, parameters, transaction);
            // Rows are walked from the end, so RemoveAt never shifts a row that has not been
            // checked yet.
            for (int i = result.Rows.Count - 1; i >= 0; i--)
            {
                if (result.Rows[i][4] == DBNull.Value || ((System.Convert.ToUInt64(result.Rows[i][4]) & (ulong)articleStatus) != (ulong)articleStatus))
                {
                    result.Rows.RemoveAt(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Include and exclude filtering on the name and number table. A row must carry every
        /// included bit, and it is removed only when it carries every excluded bit. The elapsed
        /// time is written to the console.
        /// </summary>
        public DataTable GetLuminaireTableByStatus(List<ArticleStatus> articleStatiIncluded, List<ArticleStatus> articleStatiExcluded, bool transaction)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Articles),
                    new OleDatabaseCommandParameter("LangDepInfoTypeID", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleName),
                    new OleDatabaseCommandParameter("LangDepInfoTypeIDNum", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleNumber)
                };

            // Aggregate ORs the enum values into one mask: values 1 and 4 would give 5, and an
            // empty list gives 0.
            int lstatus = articleStatiIncluded.Aggregate(0, (current, status) => current | (int)status);
            int lstatusNot = articleStatiExcluded.Aggregate(0, (current, status) => current | (int)status);

            string statement = "SELECT Node.ID AS ArticleNodeID, Article.InternalIdentifier, LanguageDependentInfo.Content, LanguageDependentInfoNum.Content AS ArticleNumber, [_ArticleStatus].ArticleStatusID\n" +
                "FROM (((((Node LEFT JOIN (LanguageDependentInfo RIGHT JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) LEFT JOIN Link ON Node.ID = Link.ParentID) LEFT JOIN Article ON Link.ChildID = Article.ID) LEFT JOIN LanguageDependentInfoLink AS LanguageDependentInfoLinkNum ON Node.ID = LanguageDependentInfoLinkNum.ParentID) LEFT JOIN LanguageDependentInfo AS LanguageDependentInfoNum ON LanguageDependentInfoLinkNum.ChildID = LanguageDependentInfoNum.ID) LEFT JOIN _ArticleStatus ON Node.ID = [_ArticleStatus].ArticleID\n" +
                "WHERE Node.NodeTypeID=[NodeTypeID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LangDepInfoTypeID:] AND LanguageDependentInfo.LanguageID=0 AND LanguageDependentInfoNum.DialDefined=1 AND LanguageDependentInfoNum.LanguageID=0 AND LanguageDependentInfoNum.LanguageDependentInfoTypeID=[LangDepInfoTypeIDNum:]";

            var result = ExecuteDBQuery(statement, parameters, transaction);

            for (int i = result.Rows.Count - 1; i >= 0; i--)
            {

                // With lstatus 5, status 7 is kept (7 & 5 = 5) and status 3 is dropped (3 & 5 =
                // 1). Rows with a null status are dropped only when an include mask is set; with
                // lstatus 0, every row passes this test.
                if ((result.Rows[i][4] == DBNull.Value && lstatus != 0) || (result.Rows[i][4] != DBNull.Value && (Convert.ToInt32(result.Rows[i][4]) & lstatus) != lstatus))
                {
                    result.Rows.RemoveAt(i);
                    continue;
                }

                if (result.Rows[i][4] != DBNull.Value)
                {
                    // Exclusion requires all excluded bits. With lstatusNot 6, status 7 is dropped
                    // (7 & 6 = 6) and status 3 is kept (3 & 6 = 2). A null status is never
                    // excluded.
                    if (lstatusNot != 0 && (Convert.ToInt32(result.Rows[i][4]) & lstatusNot) == lstatusNot)
                    {
                        result.Rows.RemoveAt(i);
                        continue;
                    }
                }
            }

            sw.Stop();
            // Prints the elapsed milliseconds to the console on every call.
            Console.WriteLine("ArticleRepository::GetLuminaireTableByStatus: " + sw.ElapsedMilliseconds + " ms");

            return result;
        }

        /// <summary>
        /// Same inclusion rule as GetLuminaireTableByStatus, but exclusion drops a row that shares
        /// any bit with the excluded mask, not only a row that has all of them.
        /// </summary>
        public DataTable GetLuminaireTableByStatusIncANDExcOR(List<ArticleStatus> articleStatiIncluded, List<ArticleStatus> articleStatiExcluded, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Articles),
                    new OleDatabaseCommandParameter("LangDepInfoTypeID", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleName),
                    new OleDatabaseCommandParameter("LangDepInfoTypeIDNum", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleNumber)
                };

            // AND
            int lstatus = articleStatiIncluded.Aggregate(0, (current, status) => current | (int)status);

            // OR
            int lstatusNot = articleStatiExcluded.Aggregate(0, (current, status) => current | (int)status);

            string statement = "SELECT Node.ID AS ArticleNodeID, Article.InternalIdentifier, LanguageDependentInfo.Content, LanguageDependentInfoNum.Content AS ArticleNumber, [_ArticleStatus].ArticleStatusID\n" +
                "FROM (((((Node LEFT JOIN (LanguageDependentInfo RIGHT JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) LEFT JOIN Link ON Node.ID = Link.ParentID) LEFT JOIN Article ON Link.ChildID = Article.ID) LEFT JOIN LanguageDependentInfoLink AS LanguageDependentInfoLinkNum ON Node.ID = LanguageDependentInfoLinkNum.ParentID) LEFT JOIN LanguageDependentInfo AS LanguageDependentInfoNum ON LanguageDependentInfoLinkNum.ChildID = LanguageDependentInfoNum.ID) LEFT JOIN _ArticleStatus ON Node.ID = [_ArticleStatus].ArticleID\n" +
                "WHERE Node.NodeTypeID=[NodeTypeID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LangDepInfoTypeID:] AND LanguageDependentInfo.LanguageID=0 AND LanguageDependentInfoNum.DialDefined=1 AND LanguageDependentInfoNum.LanguageID=0 AND LanguageDependentInfoNum.LanguageDependentInfoTypeID=[LangDepInfoTypeIDNum:]";

            var result = ExecuteDBQuery(statement, parameters, transaction);

            for (int i = result.Rows.Count - 1; i >= 0; i--)
            {

                if ((result.Rows[i][4] == DBNull.Value && lstatus != 0) || (result.Rows[i][4] != DBNull.Value && (Convert.ToInt32(result.Rows[i][4]) & lstatus) != lstatus))
                {
                    result.Rows.RemoveAt(i);
                    continue;
                }

                if (result.Rows[i][4] != DBNull.Value)
                {
                    // With lstatusNot 6, status 3 is dropped here (3 & 6 = 2, which is greater
                    // than 0), whereas GetLuminaireTableByStatus keeps it. An empty exclude list
                    // gives 0 and drops nothing.
                    if ((Convert.ToInt32(result.Rows[i][4]) & lstatusNot) > 0)
                    {
                        result.Rows.RemoveAt(i);
                        continue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Any-bit inclusion: a row needs at least one included bit. Exclusion works as in
        /// GetLuminaireTableByStatusIncANDExcOR, where any shared bit drops the row.
        /// </summary>
        public DataTable GetLuminaireTableByStatusOR(List<ArticleStatus> articleStatiIncluded, List<ArticleStatus> articleStatiExcluded, bool transaction)
        {

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Articles),
                    new OleDatabaseCommandParameter("LangDepInfoTypeID", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleName),
                    new OleDatabaseCommandParameter("LangDepInfoTypeIDNum", OleDbType.Integer, (int)LanguageDependentInfoTypes.ArticleNumber)
                };

            // Plain loops build the same OR masks as the Aggregate calls in the other overloads;
            // an empty list leaves the mask at 0.
            int lstatus = 0;
            foreach (var status in articleStatiIncluded)
            {
                lstatus |= (int)status;
            }
            int lstatusNot = 0;
            foreach (var status in articleStatiExcluded)
            {
                lstatusNot |= (int)status;
            }

            string statement = "SELECT Node.ID AS ArticleNodeID, Article.InternalIdentifier, LanguageDependentInfo.Content, LanguageDependentInfoNum.Content AS ArticleNumber, [_ArticleStatus].ArticleStatusID\n" +
                "FROM (((((Node LEFT JOIN (LanguageDependentInfo RIGHT JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) LEFT JOIN Link ON Node.ID = Link.ParentID) LEFT JOIN Article ON Link.ChildID = Article.ID) LEFT JOIN LanguageDependentInfoLink AS LanguageDependentInfoLinkNum ON Node.ID = LanguageDependentInfoLinkNum.ParentID) LEFT JOIN LanguageDependentInfo AS LanguageDependentInfoNum ON LanguageDependentInfoLinkNum.ChildID = LanguageDependentInfoNum.ID) LEFT JOIN _ArticleStatus ON Node.ID = [_ArticleStatus].ArticleID\n" +
                "WHERE Node.NodeTypeID=[NodeTypeID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LangDepInfoTypeID:] AND LanguageDependentInfo.LanguageID=0 AND LanguageDependentInfoNum.DialDefined=1 AND LanguageDependentInfoNum.LanguageID=0 AND LanguageDependentInfoNum.LanguageDependentInfoTypeID=[LangDepInfoTypeIDNum:]";

            var result = ExecuteDBQuery(statement, parameters, transaction);

            for (int i = result.Rows.Count - 1; i >= 0; i--)
            {

                // With lstatus 5, status 2 is dropped (2 & 5 = 0) and status 4 is kept (4 & 5 =
                // 4). When lstatus is 0, every row passes, including rows with a null status.
                if ((result.Rows[i][4] == DBNull.Value && lstatus != 0) || (result.Rows[i][4] != DBNull.Value && (Convert.ToInt32(result.Rows[i][4]) & lstatus) == 0 && lstatus != 0))
                {
                    result.Rows.RemoveAt(i);
                    continue;
                }

                if (result.Rows[i][4] != DBNull.Value)
                {
                    if ((Convert.ToInt32(result.Rows[i][4]) & lstatusNot) > 0)
                    {
                        result.Rows.RemoveAt(i);
                        continue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses inner joins to Link, Article and _ArticleStatus, so only nodes of type 0 and
        /// subtype 0 that have a Link with ChildTableNameID 0 and a status row appear. Name and
        /// number texts come from LEFT-joined subqueries and may be null. Rows whose status has all
        /// bits of articleStatus are then removed in memory.
        /// </summary>
        public DataTable GetLuminaireTableWithoutStatus(ArticleStatus articleStatus, bool transaction)
        {
            string statement = "SELECT\n" +
                                "    n.ID AS ArticleNodeID,\n" +
                                "    a.InternalIdentifier,\n" +
                                "    nameQ.Content AS Content,\n" +
                                "    numQ.Content AS ArticleNumber,\n" +
                                "    ast.ArticleStatusID\n" +
                                "FROM\n" +
                                "    ((((Node AS n\n" +
                                "                INNER JOIN Link AS l ON l.ParentID = n.ID)\n" +
                                "                INNER JOIN Article AS a ON a.ID = l.ChildID)\n" +
                                "                INNER JOIN _ArticleStatus AS ast ON ast.ArticleID = n.ID)\n" +
                                "        LEFT JOIN (\n" +
                                "            SELECT ldiLink.ParentID, ldi.Content\n" +
                                "            FROM LanguageDependentInfoLink AS ldiLink\n" +
                                "            INNER JOIN LanguageDependentInfo AS ldi ON ldi.ID = ldiLink.ChildID\n" +
                                "            WHERE ldi.DialDefined = 1 AND ldi.LanguageDependentInfoTypeID = 0 AND ldi.LanguageID = 0\n" +
                                "        ) AS nameQ ON nameQ.ParentID = n.ID)\n" +
                                "        LEFT JOIN (\n" +
                                "            SELECT ldiLink.ParentID, ldi.Content\n" +
                                "            FROM LanguageDependentInfoLink AS ldiLink\n" +
                                "            INNER JOIN LanguageDependentInfo AS ldi ON ldi.ID = ldiLink.ChildID\n" +
                                "            WHERE ldi.DialDefined = 1 AND ldi.LanguageDependentInfoTypeID = 1 AND ldi.LanguageID = 0\n" +
                                "        ) AS numQ ON numQ.ParentID = n.ID\n" +
                                "WHERE\n" +
                                "    n.NodeTypeID = 0\n" +
                                "    AND n.NodeSubTypeID = 0\n" +
                                "    AND l.ChildTableNameID = 0;";

            var result = ExecuteDBQuery(statement, null, transaction);

            for (int i = result.Rows.Count - 1; i >= 0; i--)
            {
                // Removal happens only when every bit of articleStatus is set. With a status of 6
                // and a flag value of 2, the row goes; with a status of 5, it stays. A null status
                // is kept.
                if ((result.Rows[i][4] != DBNull.Value && ((Convert.ToInt32(result.Rows[i][4]) & (int)articleStatus) == (int)articleStatus)))
                {
                    result.Rows.RemoveAt(i);
                    continue;
                }
            }

            return result;
        }

        /// <summary>
        /// Same status filter as GetLuminaireTableWithoutStatus, but the statement sorts by
        /// InternalIdentifier and requires a name text through an INNER JOIN; the number text stays
        /// optional. The elapsed time is printed to the console.
        /// </summary>
        public DataTable GetLuminaireTableWithoutStatusOrderBy(ArticleStatus articleStatus, string orderByField, bool transaction)
        {
            Stopwatch sw = Stopwatch.StartNew();


            string statement = "\n" +
                "                SELECT articleNode.ID AS ArticleNodeID, idf.InternalIdentifier,\n" +
                "                    name.Content, num.Content as ArticleNumber,\n" +
                "                    ast.ArticleStatusID\n\n" +
                "                FROM (((((\n" +
                "                    SELECT *\n" +
                "                    FROM Node\n" +
                "                    WHERE NodeTypeID = 0 AND NodeSubTypeID = 0\n" +
                "                ) as articleNode\n\n" +
                "                INNER JOIN (\n" +
                "                    SELECT link.ParentID AS ID, ldi.Content\n" +
                "                    FROM ((\n" +
                "                        SELECT *\n" +
                "                        FROM LanguageDependentInfo as info\n" +
                "                        WHERE info.DialDefined = 1\n" +
                "                        AND info.LanguageDependentInfoTypeID = 0\n" +
                "                        AND info.LanguageID = 0\n" +
                "                    ) as ldi\n" +
                "                    INNER JOIN LanguageDependentInfoLink as link ON\n" +
                "                        link.ChildID = ldi.ID)) as name ON\n" +
                "                    name.ID = articleNode.ID)\n\n" +
                "                LEFT JOIN (\n" +
                "                    SELECT link.ParentID AS ID, ldi.Content\n" +
                "                    FROM ((\n" +
                "                        SELECT *\n" +
                "                        FROM LanguageDependentInfo as info\n" +
                "                        WHERE info.DialDefined = 1\n" +
                "                        AND info.LanguageDependentInfoTypeID = 1\n" +
                "                        AND info.LanguageID = 0\n" +
                "                    ) as ldi\n" +
                "                    INNER JOIN LanguageDependentInfoLink as link ON\n" +
                "                        link.ChildID = ldi.ID)) as num on\n" +
                "                    num.ID = articleNode.ID)\n\n" +
                "                INNER JOIN (\n" +
                "                    SELECT link.ParentID as id, p.InternalIdentifier\n" +
                "                    FROM Link\n" +
                "                    INNER JOIN Article as p ON\n" +
                "                        p.ID = link.ChildID\n" +
                "                    WHERE link.ChildTableNameID=0) as idf on\n" +
                "                    idf.id = articleNode.id\n" +
                "                )\n\n" +
                "                INNER JOIN _ArticleStatus as ast on\n" +
                "                    ast.ArticleID = articleNode.ID)\n\n" +
                "                ORDER BY idf.InternalIdentifier;";

            // Removing rows after loading keeps the ORDER BY sequence of the rows that remain.
            DataTable result = ExecuteDBQuery(statement, null, transaction);
            for (int i = result.Rows.Count - 1; i >= 0; i--)
            {
                if ((result.Rows[i][4] != DBNull.Value && ((Convert.ToInt32(result.Rows[i][4]) & (int)articleStatus) == (int)articleStatus)))
                {
                    result.Rows.RemoveAt(i);
                    continue;
                }
            }

            sw.Stop();
            Console.WriteLine("ArticleRepository::GetLuminaireTableWithoutStatusOrderBy" + sw.ElapsedMilliseconds + " ms");


            return result;
        }
        /// <summary>
        /// Shortcut that includes regions and runs the queries with the transaction flag set.
        /// </summary>
        public Article GetIncompleteLuminaire(int nodeID, int langID)
        {
            return GetIncompleteLuminaire(nodeID, langID, true, true);
        }

        /// <summary>
        /// Sets ForSearchTableBuilderOnly for the duration of the load. The finally block resets it
        /// to false even when the load throws, rather than restoring any earlier value.
        /// </summary>
        public Article GetIncompleteLuminaire(int nodeID, int langID, bool includeRegions, bool useTransaction)
        {
            var resourceStorage = Locator.Resolve<RepositoryStorage>();

            try
            {
                resourceStorage.ForSearchTableBuilderOnly = true;

                return GetSimpleLuminaire(nodeID, langID, includeRegions, useTransaction);
            }
            finally
            {
                resourceStorage.ForSearchTableBuilderOnly = false;
            }
        }

        /// <summary>
        /// Shortcut that runs the queries with the transaction flag set; regions are included
        /// unless the caller passes false.
        /// </summary>
        public Article GetLuminaireUsingFileCache(int nodeID, int langID, bool includeRegions = true)
        {
            return GetLuminaireUsingFileCache(nodeID, langID, includeRegions, true);
        }

        /// <summary>
        /// The previous UseFileContentCache value is saved and restored in finally, so a nested
        /// call does not leave the outer caller's setting changed.
        /// </summary>
        public Article GetLuminaireUsingFileCache(int nodeID, int langID, bool includeRegions, bool useTransaction)
        {
            var resourceStorage = Locator.Resolve<RepositoryStorage>();

            var prevUseFileContentCache = resourceStorage.UseFileContentCache;

            try
            {
                resourceStorage.UseFileContentCache = true;
                return GetSimpleLuminaire(nodeID, langID, includeRegions, useTransaction);
            }
            finally
            {
                resourceStorage.UseFileContentCache = prevUseFileContentCache;
            }
        }

        /// <summary>
        /// Sets UseFileContentCache and ForUldUsageOnly for one load and restores both afterwards.
        /// ForUldUsageOnly is part of GetSimpleLuminaire's cache key and makes it skip groups,
        /// search applications, design categories and regions.
        /// </summary>
        public Article GetUldReadyLuminaire(int nodeID, int langID)
        {
            var resourceStorage = Locator.Resolve<RepositoryStorage>();

            var prevUseFileContentCache = resourceStorage.UseFileContentCache;
            var prevForUldUsageOnly = resourceStorage.ForUldUsageOnly;

            try
            {
                resourceStorage.UseFileContentCache = true;
                resourceStorage.ForUldUsageOnly = true;

                return GetSimpleLuminaire(nodeID, langID);
            }
            finally
            {
                resourceStorage.UseFileContentCache = prevUseFileContentCache;
                resourceStorage.ForUldUsageOnly = prevForUldUsageOnly;
            }
        }


        /// <summary>
        /// A reduced load: node ID, language 0 texts, the Article row fields, geometries and
        /// geometry combis, then geometry parent resolution. It sets ForSearchTableBuilderOnly and
        /// GetOnlyLdcInfos, which finally resets to false. Status, informations, mountings, files
        /// and the article cache are not used.
        /// </summary>
        public Article GetLdcInformation(int nodeID)
        {
            var resourceStorage = Locator.Resolve<RepositoryStorage>();
            var structureRepository = Locator.Resolve<StructureRepository>();
            var geometryRepo = Locator.Resolve<GeometryRepository>();
            resourceStorage.ForSearchTableBuilderOnly = true;
            resourceStorage.GetOnlyLdcInfos = true;
            // Lamps are already loaded before the articles themselves i.e.
            // LampGeometry.ParentNode is already set
            resourceStorage.TempIdTable = new Dictionary<Geometry, object>();
            try
            {
                Article result = new Article();

                result.ID = nodeID;
                result.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, 0, false);

                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("ArticleTableName", OleDbType.Integer, (int)TableNames.Article),
                    new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID)
                };

                // Selects the Article row that is linked from the node through a Link whose
                // ChildTableNameID is the Article table.
                string statement = "SELECT Article.ID AS ArticleID, Article.InternalIdentifier, Article.TimeStamp, Article.Manufacturer, Article.LastModified" + "\n" +
                "FROM Node INNER JOIN (Article INNER JOIN Link ON Article.ID = Link.ChildID) ON (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID)" + "\n" +
                "WHERE Link.ChildTableNameID=[ArticleTableName:] AND Node.ID=[NodeID:]";

                using (DataTable res = ExecuteDBQuery(statement, parameters, false))
                {
                    if (res.Rows.Count > 0)
                    {
                        result.ArticleInfoID = System.Convert.ToInt32(res.Rows[0]["ArticleID"]);
                        result.InternalIdentifier = (string)res.Rows[0]["InternalIdentifier"];
                        DateTime dt;
                        // TimeStamp is parsed only when the column comes back as a string. Any
                        // other type or unparsable text makes TryParse fail, and the current UTC
                        // time is used instead.
                        result.TimeStamp = DateTime.TryParse((res.Rows[0]["TimeStamp"] as string), out dt) ? dt : DateTime.UtcNow;

                        if (res.Rows[0]["LastModified"] is DBNull)
                        {
                            result.LastModified = DateTime.UtcNow;
                        }
                        else
                        {
                            // A DBNull LastModified falls back to the current UTC time; any other
                            // value goes through Convert.ToDateTime.
                            result.LastModified = Convert.ToDateTime(res.Rows[0]["LastModified"]);
                        }
                        
                        // Manufacturer is a direct cast, so a null database value throws
                        // InvalidCastException.
                        result.Manufacturer = (string)res.Rows[0]["Manufacturer"];
                    }

                    // Load only ldc info geometries

                    result.Geometries = geometryRepo.GetGeometryList(nodeID, 0, true);
                    result.GeometryCombis = geometryRepo.GetGeometryCombiList(nodeID, 0, false);


                    // Keys whose value is an int are child geometries, and the int is their
                    // parent's ID. The parent is found by scanning all keys for that ID, which is
                    // quadratic in the number of entries. An ID of -1, or a parent not among this
                    // article's loaded geometries, throws. For example, a child with value 15 gets
                    // Parent set to the key whose ID is 15.
                    foreach (var g in resourceStorage.TempIdTable.Keys)
                    {
                        if (resourceStorage.TempIdTable[g] != null && resourceStorage.TempIdTable[g] is int)
                        {
                            var parentID = (int)resourceStorage.TempIdTable[g];
                            if (parentID == -1)
                            {
                                throw new NotSupportedException("ParentID of geometry with ID " + g.ID + " must not be -1");
                            }
                            Geometry parentGeo = null;
                            foreach (var p in resourceStorage.TempIdTable.Keys)
                            {
                                if (p.ID == parentID)
                                {
                                    parentGeo = p;
                                    break;
                                }
                            }
                            if (parentGeo == null)
                            {
                                throw new NotSupportedException("Unable to locate parent geometry in current article.");
                            }
                            g.Parent = parentGeo;
                        }
                    }
                }
                return result;
            }
            finally
            {
                resourceStorage.ForSearchTableBuilderOnly = false;
                resourceStorage.GetOnlyLdcInfos = false;
            }
        }

        /// <summary>
        /// Runs lazily: nothing executes until the result is enumerated. The query runs on the
        /// first MoveNext, and the DataTable is disposed when enumeration finishes or the
        /// enumerator is disposed. The IDs are joined into the statement text: [3, 9] becomes "3,
        /// 9" in place of %IDS%.
        /// </summary>
        public IEnumerable<int> GetArticleIdsByLangDepInfoIds(IEnumerable<int> langDepInfoIds, bool transaction)
        {
            var ids = string.Join(", ", langDepInfoIds);
            // string.Join over an empty sequence gives "", so a length of 0 means no IDs were
            // passed, and the iterator ends without querying.
            if (ids.Length == 0)
            {
                yield break;
            }
            // Returns distinct Link.ChildID values of type 0 nodes that own any of the given
            // texts. Link is not filtered by ChildTableNameID here, so children of any table are
            // included.
            const string statement = @"SELECT DISTINCT Link.ChildID
                                      FROM (LanguageDependentInfo INNER JOIN (Node INNER JOIN LanguageDependentInfoLink ON Node.ID = LanguageDependentInfoLink.ParentID) ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) INNER JOIN Link ON (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID)
                                      WHERE (((LanguageDependentInfo.ID) In (%IDS%)) AND ((Node.NodeTypeID)=0));";

            using (var result = ExecuteDBQuery(statement.Replace("%IDS%", ids), new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>(), transaction))
            {
                foreach (DataRow currentRow in result.Rows)
                {
                    var currentId = Convert.ToInt32(currentRow["ChildID"]);
                    yield return currentId;
                }
            }
        }

        /// <summary>
        /// Shortcut that includes regions and runs the queries with the transaction flag set.
        /// </summary>
        public Article GetSimpleLuminaire(int nodeID, int langID)
        {
            return GetSimpleLuminaire(nodeID, langID, true);
        }

        /// <summary>
        /// Shortcut that runs the queries with the transaction flag set.
        /// </summary>
        public Article GetSimpleLuminaire(int nodeID, int langID, bool includeRegions)
        {
            return GetSimpleLuminaire(nodeID, langID, includeRegions, true);
        }

        /// <summary>
        /// Full load of an article node: status, informations, texts, Article row, geometries,
        /// mountings, files, and, unless ForUldUsageOnly is set, groups, search applications,
        /// design categories and regions. The finished Article is then cached when caching is on.
        /// </summary>
        public Article GetSimpleLuminaire(int nodeID, int langID, bool includeRegions, bool useTransaction)
        {
            var repositoryStorage = Locator.Resolve<RepositoryStorage>();
            var structureRepository = Locator.Resolve<StructureRepository>();
            var lumsearchRepository = Locator.Resolve<LumSearchRepository>();
            var mountingRepository = Locator.Resolve<MountingRepository>();
            var geometryRepository = Locator.Resolve<GeometryRepository>();
            var fileRepository = Locator.Resolve<FileRepository>();
            var groupRepository = Locator.Resolve<GroupRepository>();
            var designCategoryRepository = Locator.Resolve<DesignCategoryRepository>();
            var regionRepository = Locator.Resolve<RegionRepository>();

            // The cache is keyed by node ID, langID, includeRegions and ForUldUsageOnly, so an
            // article loaded without its groups or regions is never returned to a call that loads
            // them. A hit returns the same Article instance that was stored.
            string cacheKey = nodeID + "_" + langID + "_" + includeRegions + "_" + repositoryStorage.ForUldUsageOnly;
            // For node 42, language 1, regions included and ForUldUsageOnly off, the key is
            // "42_1_True_False". A hit increments ArticleCacheStats[0] and returns the stored
            // object, so changes a caller makes to it are seen by later hits.
            if (repositoryStorage.UseCatalogueCache && repositoryStorage.ArticleCache.ContainsKey(cacheKey))
            {
                repositoryStorage.ArticleCacheStats[0] += 1;
                return (Article)repositoryStorage.ArticleCache.GetItem(cacheKey);
            }

            // Lamps are already loaded before the articles themselves i.e.
            // LampGeometry.ParentNode is already set
            repositoryStorage.TempIdTable = new Dictionary<Geometry, object>();

            Article result = new Article();

            result.ID = nodeID;
            // Status comes from GetArticleStatus, which may answer from the whole-table status
            // cache.
            result.Status = GetArticleStatus(nodeID, useTransaction);
            result.Infos = structureRepository.GetInformationList(nodeID, useTransaction);
            result.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, useTransaction);

            // The Article row is found through the node's Article links. This lookup always passes
            // false as its transaction flag, and only the first link is used. With no link,
            // ArticleInfoID, InternalIdentifier, TimeStamp, Manufacturer and LastModified keep the
            // values of a new Article.
            List<int> l_a = structureRepository.GetLinksByParentId(nodeID, (int)TableNames.Article, false);

            if (l_a.Count > 0)
            {
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                        new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, l_a[0])
                };

                // The parameter named NodeID carries the Article row ID taken from l_a[0], not the
                // node ID.
                string statement = "SELECT Article.ID AS ArticleID, Article.InternalIdentifier, Article.TimeStamp, Article.Manufacturer, Article.LastModified" + "\n" +
                                   "FROM Article" + "\n" +
                                   "WHERE Article.ID=[NodeID:]";

                using (DataTable res = ExecuteDBQuery(statement, parameters, useTransaction))
                {
                    if (res.Rows.Count > 0)
                    {
                        result.ArticleInfoID = System.Convert.ToInt32(res.Rows[0]["ArticleID"]);
                        result.InternalIdentifier = (string)res.Rows[0]["InternalIdentifier"];
                        DateTime dt;
                        // Same fallback as in GetLdcInformation: a TimeStamp that is not a
                        // parsable string becomes the current UTC time.
                        result.TimeStamp = DateTime.TryParse((res.Rows[0]["TimeStamp"] as string), out dt) ? dt : DateTime.UtcNow;

                        if (res.Rows[0]["LastModified"] is DBNull)
                        {
                            result.LastModified = DateTime.UtcNow;
                        }
                        else
                        {
                            result.LastModified = Convert.ToDateTime(res.Rows[0]["LastModified"]);
                        }
                        result.Manufacturer = (string)res.Rows[0]["Manufacturer"];


                    }
                }
            }


            // Geometry loads run before parent resolution, which reads TempIdTable at the end of
            // this method.
            result.Geometries = geometryRepository.GetGeometryList(nodeID, langID, useTransaction);
            result.GeometryCombis = geometryRepository.GetGeometryCombiList(nodeID, langID, useTransaction);
            result.GeometryCombiOptionals = geometryRepository.GetGeometryCombiOptionalList(nodeID, langID, useTransaction);
            result.GeometryOptionals = geometryRepository.GetGeometryOptionalList(nodeID, langID, useTransaction);


            // Only the first MountingInfo sub-node is loaded; any further ones are ignored.
            List<Node> l_mounting = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.MountingInfo, useTransaction);
            // A failure while loading the mounting fails the whole load, so the article is never
            // returned (and saved back) without its mounting. Only the first mounting sub-node is
            // used.
            try
            {
                if (l_mounting.Count > 0)
                {
                    result.MountingNode = mountingRepository.GetMounting(l_mounting[0].Id, langID, useTransaction);
                }
                else
                {
                    result.MountingNode = null;
                }
            }
            catch
            {
                result.MountingNode = null;
                throw;
            }

            // Same handling as the mounting above: only the first MountingOptionals sub-node is
            // loaded, and a failure clears the field and rethrows.
            List<Node> l_mounting_optionals = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.MountingOptionals, useTransaction);
            try
            {
                if (l_mounting_optionals.Count > 0)
                {
                    result.MountingOptionalsNode = mountingRepository.GetMountingOptionals(l_mounting_optionals[0].Id, langID, useTransaction);
                }
                else
                {
                    result.MountingOptionalsNode = null;
                }
            }
            catch
            {
                result.MountingOptionalsNode = null;
                throw;
            }

            // Files are loaded for every mode, including ForUldUsageOnly.
            result.Files = fileRepository.GetFileList(nodeID, useTransaction);

            // In ForUldUsageOnly mode, groups, search applications, design categories and regions
            // are not loaded and keep whatever a new Article holds.
            if (!repositoryStorage.ForUldUsageOnly)
            {
                result.Groups = groupRepository.GetNodeGroupList(nodeID, langID, useTransaction);
                foreach (Group g in result.Groups)
                {
                    // LinkOnly is set so that SaveSimpleLuminaire relinks these groups instead of
                    // throwing for them.
                    g.LinkOnly = true;
                }

                result.LUMSearchApplications = lumsearchRepository.GetNodeLUMsearchApplicationList(nodeID, langID, useTransaction);
                result.DesignCategories = designCategoryRepository.GetDesignCategoryList(nodeID, langID, useTransaction);
                foreach (var designCategory in result.DesignCategories)
                {
                    designCategory.LinkOnly = true;
                }
                if (includeRegions)
                {
                    // Each Regions sub-node is loaded by ID through RegionRepository, one call per
                    // region.
                    result.Regions = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.Regions, useTransaction).Select(x =>
                        regionRepository.GetById(x.Id, useTransaction)).ToList();
                }
            }

            // Same parent resolution as in GetLdcInformation. An int value names the parent's ID,
            // which must be found among this article's geometries, or NotSupportedException is
            // thrown.
            foreach (var g in repositoryStorage.TempIdTable.Keys)
            {
                if (repositoryStorage.TempIdTable[g] != null && repositoryStorage.TempIdTable[g] is int)
                {
                    var parentID = (int)repositoryStorage.TempIdTable[g];
                    if (parentID == -1)
                    {
                        throw new NotSupportedException("ParentID of geometry with ID " + g.ID + " must not be -1");
                    }
                    Geometry parentGeo = null;
                    foreach (var p in repositoryStorage.TempIdTable.Keys)
                    {
                        if (p.ID == parentID)
                        {
                            parentGeo = p;
                            break;
                        }
                    }
                    if (parentGeo == null)
                    {
                        throw new NotSupportedException("Unable to locate parent geometry in current article.");
                    }
                    g.Parent = parentGeo;
                }
            }
            // The article is stored only after a complete load, so a load that throws anywhere
            // above caches nothing. ArticleCacheStats[1] counts stores.
            if (repositoryStorage.UseCatalogueCache)
            {
                repositoryStorage.ArticleCacheStats[1] += 1;
                repositoryStorage.ArticleCache.Add(cacheKey, result);
            }

            return result;
        }

        /// <summary>
        /// Returns the GUIShapeID of the first row for the given Shape3D, or -1 when there is none.
        /// If several distinct values exist, the statement has no ORDER BY to decide which comes
        /// first.
        /// </summary>
        public int GetGUIShapeID(int dxShape3DID, bool transaction)
        {
            int info_id = -1;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter("dxShape3DID", OleDbType.Integer, dxShape3DID)
            };

            string statement = "SELECT DISTINCT LuminaireTypeInformation.GUIShapeID" + "\n" +
                               "                                 FROM LuminaireTypeInformation" + "\n" +
                               "                                 WHERE LuminaireTypeInformation.Shape3D=[dxShape3DID:]";

            using (DataTable result = ExecuteDBQuery(statement, parameters, transaction))
            {
                if (result.Rows.Count > 0)
                {
                    info_id = Convert.ToInt32(result.Rows[0]["GUIShapeID"]);
                }
                return info_id;
            }

        }

        /// <summary>
        /// Decodes the BinaryContent bytes into an Image, or returns null when no row has the ID.
        /// The MemoryStream is not disposed, because Image.FromStream needs its stream open for the
        /// image's lifetime. A DBNull BinaryContent makes the byte[] cast throw.
        /// </summary>
        public Image GetLuminairePicture(int pictureID, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter("pictureID", OleDbType.Integer, pictureID)
            };

            string statement = "SELECT BinaryContent FROM LuminairePictures WHERE ID=[pictureID:]";

            using (DataTable res = ExecuteDBQuery(statement, parameters, transaction))
            {
                if (res.Rows.Count > 0)
                {
                    var binaryContent = (byte[])res.Rows[0]["BinaryContent"];
                    return Image.FromStream(new MemoryStream(binaryContent));
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the IDs of article nodes that are the parent in a NodeLink whose child is the
        /// group node. DISTINCT collapses repeated links to one ID.
        /// </summary>
        public List<int> GetLuminaireIDsByGroupNode(int groupNodeID, bool transaction)
        {
            List<int> result = new List<int>();
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
            {
                new OleDatabaseCommandParameter("GroupNodeID", OleDbType.Integer, groupNodeID),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Articles)
            };

            string statement = "SELECT DISTINCT Node.ID" + " " +
            "FROM (NodeLink INNER JOIN Node ON NodeLink.ParentID = Node.ID) INNER JOIN Node AS Node_1 ON NodeLink.ChildID = Node_1.ID" + " " +
            "WHERE Node_1.ID=[GroupNodeID:] AND Node.NodeTypeID=[NodeTypeID:]";

            using (DataTable res = ExecuteDBQuery(statement, parameters, transaction))
            {
                int count = res.Rows.Count;
                for (int i = 0; i < count; i++)
                {
                    int articleNodeID = System.Convert.ToInt32(res.Rows[i]["ID"]);
                    result.Add(articleNodeID);
                }
                return result;
            }
        }

        /// <summary>
        /// Reads the LicenseKey option as a string and returns ToolLicense.GetLicensee for it. The
        /// cast throws if the option holds a non-string object. The Obsolete attribute gives
        /// callers the SYSLIB0011 diagnostic.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public string GetManufacturerName()
        {
            string licKey = (string)ToolSettingsAccess.GetOption("LicenseKey");
            return ToolLicense.GetLicensee(licKey);
        }
    }
}
