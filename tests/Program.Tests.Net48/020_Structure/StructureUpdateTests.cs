/*
 * Runs the database structure updater, the XML importer and the compactor on a catalogue file in
 * the inherited Folder. Each fact first alters the file with raw SQL so it looks older, or holds
 * duplicates or wasted space, then runs one of them and checks the result with queries. xUnit
 * builds a new instance per fact, so the constructor creates the file from the template and saves
 * one article anew each time, keeping the path and article id in fields. Every step opens its own
 * DBA on the path and disposes it before the next step, so later connections see what earlier ones
 * wrote. The static DBA.RunAbsoluteEquipmentFixer is switched on only around updater runs and
 * reset in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using Dial.Data.OleDatabases;
using Structure;
using Structure.LumSearchDataAccess.DataStructure;
using Structure.LumSearchDataAccess.XmlImporter;
using StructureEnums;
using Xunit;

namespace Program.Tests.Net48.Structure
{
    public class StructureUpdateTests : TestFolder
    {
        /// <summary>
        /// Path of the catalogue file that every step of a fact opens.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// ID of the article the constructor saves, used to read it back after updates.
        /// </summary>
        private readonly int _articleId;

        // A catalogue with one article (a lamp and a triangular housing), made from the template.
        public StructureUpdateTests()
        {
            _path = Path.Combine(Folder, "Catalogue.dxb");
            // The file is created from the template before any DBA opens the path.
            DBA.CreateDatabaseFromTemplate(_path);
            using (var dba = new DBA(_path))
            {
                dba.OpenDBConnection();
                var lamp = new LampGeometry();
                lamp.SetName(0, "LED 830");
                lamp.LampData.Flux = 1000;
                lamp.LampData.IsAbsolutePhotometry = true;
                // This housing gets only SizeX and SizeY; after the update its SizeZ reads 0.2,
                // the same as the SizeY given here.
                var housing = new Geometry { NodeSubType = (int)NodeSubTypes.LuminaireCase, Shape3D = 32, SizeX = 0.5, SizeY = 0.2 };
                var article = new Article { InternalIdentifier = "TR-1" };
                article.SetName(0, "Triangle");
                article.Geometries.AddRange(new Geometry[] { lamp, housing });
                _articleId = dba.SaveSimpleLuminaire(article, true);
            }
        }

        /// <summary>
        /// Runs one query on a fresh connection and flattens the result, joining cells with a bar
        /// and rows with a semicolon. For example, one row of 1300, 74 and Diameter becomes
        /// 1300|74|Diameter, and no rows give an empty string.
        /// </summary>
        private string Query(string sql)
        {
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            using (DataTable table = dba.ExecuteDBQuery(sql))
            {
                return string.Join(";", table.Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));
            }
        }

        [Fact]
        public void OlderDatabaseIsBroughtUpToDateAndASecondRunFindsNothingToDo()
        {
            // Structure version 25, last opened with 3.11.1.0: a table, a column and an index of
            // version 29 are missing, the lamp has no colour temperature, the triangle no height.
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            {
                foreach (string sql in new[]
                {
                    "UPDATE _DatabaseStatus SET [Value] = '25' WHERE Property = 'IncrementalDatabaseVersion'",
                    "UPDATE _DatabaseStatus SET [Value] = '3.11.1.0' WHERE Property = 'MinRequiredDMTVersion'",
                    "DROP TABLE LS_AttributeTemplateValues", "ALTER TABLE PhotometryData DROP COLUMN LDTInsertionSide",
                    "DROP INDEX NodeTypeID ON Node", "UPDATE LampData SET ColorTemp = NULL"
                })
                {
                    // The statements run one by one on the same connection, which is closed before
                    // the updater opens the file.
                    dba.ExecuteDBNonQuery(sql);
                }
            }

            // Each progress message is collected; one database yields the single message 1/1.
            var progress = new List<string>();
            var updater = new DatabaseStructureUpdater();
            updater.ProgressChanged += progress.Add;
            // The flag is static, so it is reset in finally to keep it out of other facts even
            // when the update throws.
            DBA.RunAbsoluteEquipmentFixer = true;
            try
            {
                // UpdateDatabase takes the path and opens the file itself.
                Assert.True(updater.UpdateDatabase(_path));
            }
            finally
            {
                DBA.RunAbsoluteEquipmentFixer = false;
            }

            Assert.Empty(updater.GetErrors());
            Assert.Equal(new[] { "1/1" }, progress);
            // The stored structure version is raised from 25 to 29.
            Assert.Equal("29", Query("SELECT [Value] FROM _DatabaseStatus WHERE Property = 'IncrementalDatabaseVersion'"));
            // The added table and column can be read (both empty), the index is there again.
            Assert.Equal("", Query("SELECT TemplateId, LDTInsertionSide FROM LS_AttributeTemplateValues, PhotometryData"));
            // The restrictions follow the OLE DB index schema order of catalog, schema, index
            // name, type and table name; one row means the NodeTypeID index on Node exists.
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            using (DataTable indexes = dba.OleDbConnection.GetSchema("Indexes", new[] { null, null, "NodeTypeID", null, "Node" }))
            {
                Assert.Equal(1, indexes.Rows.Count);
            }
            // ColorTemp, set to NULL before the update, now holds 3000.
            Assert.Equal("3000", Query("SELECT ColorTemp FROM LampData"));
            Assert.Equal("0.2", Query("SELECT SizeZ FROM Geometry WHERE Shape3DID = 32"));
            // The log text is kept so the second open below can be shown to add no entries.
            string log = Query("SELECT Action, Description FROM _Logging");
            Assert.Contains("Fixed, DifferentTables, DifferentFields, CreatedTables, CreatedFields", log);

            // Opening with a structure update now compares nothing and imports no enums again.
            using (var dba = new DBA(_path, updateStructure: true))
            {
                Assert.Empty(dba.ErrorsOnStructureUpdate);
            }
            // An unchanged log and an unchanged ColorTemp show that the second open changed
            // nothing.
            Assert.Equal(log, Query("SELECT Action, Description FROM _Logging"));
            Assert.Equal("3000", Query("SELECT ColorTemp FROM LampData"));
        }

        [Fact]
        public void LampSavedHereIsReadBackByTheLampFixersOfAnOlderVersion()
        {
            // Last opened with 3.10.2.0: the fixers of the lamp table read its rows.
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            {
                // Only the last-opened version is lowered; the structure version stays at the
                // template's.
                dba.ExecuteDBNonQuery("UPDATE _DatabaseStatus SET [Value] = '3.10.2.0' WHERE Property = 'MinRequiredDMTVersion'");
            }

            var updater = new DatabaseStructureUpdater();
            Assert.True(updater.UpdateDatabase(_path));

            Assert.Empty(updater.GetErrors());
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            using (DataTable lamps = dba.ExecuteDBQuery("SELECT * FROM LampData"))
            {
                // Flux comes back as the double 1000, and LastModified lies within five minutes of
                // the current UTC time.
                Assert.Equal(1000d, Assert.Single(lamps.Rows.Cast<DataRow>())["Flux"]);
                Assert.Equal(DateTime.UtcNow, (DateTime)lamps.Rows[0]["LastModified"], TimeSpan.FromMinutes(5));
            }
            // The diameter search attribute added for versions before 3.10.3.0 has its values in their columns.
            Assert.Equal("1300|74|Diameter", Query("SELECT AttributeID, AttributeGroupID, InternalName FROM LS_Attribute WHERE ReplicationID = '9e40b171b6f840afa4bb35c3de401aa3'"));
        }

        [Fact]
        public void LampTypesDifferingOnlyInCaseAreMergedIntoTheFirst()
        {
            // Last opened with 3.8.9.0: three lamp types "LED", "led" and "Led" hang under node 2.
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            {
                dba.ExecuteDBNonQuery("UPDATE _DatabaseStatus SET [Value] = '3.8.9.0' WHERE Property = 'MinRequiredDMTVersion'");
                // Three nodes, IDs 9001 to 9003, are given names that differ only in case. Each is
                // linked under node 2 and gets one language-dependent name row that reuses the
                // node's ID.
                foreach (var (id, content) in new[] { (9001, "LED"), (9002, "led"), (9003, "Led") })
                {
                    // The raw inserts run in this order: the node, its link under parent 2, the
                    // name row, and then the link from the node to the name row.
                    dba.ExecuteDBNonQuery($"INSERT INTO Node (ID, NodeTypeID, NodeSubTypeID, Label) VALUES ({id}, 7, 22, 'DCLampType')");
                    dba.ExecuteDBNonQuery($"INSERT INTO NodeLink (ParentID, ChildID, SortNo) VALUES (2, {id}, 0)");
                    dba.ExecuteDBNonQuery($"INSERT INTO LanguageDependentInfo (ID, LanguageID, DialDefined, SortNo, LanguageDependentInfoTypeID, Content) VALUES ({id}, 0, 1, 0, 10, '{content}')");
                    dba.ExecuteDBNonQuery($"INSERT INTO LanguageDependentInfoLink (ParentID, ChildID, SortNo) VALUES ({id}, {id}, 0)");
                }
            }

            var updater = new DatabaseStructureUpdater();
            Assert.True(updater.UpdateDatabase(_path));

            Assert.Empty(updater.GetErrors());
            // Of the three, only the first, 9001, is left with that type and subtype.
            Assert.Equal("9001", Query("SELECT ID FROM Node WHERE NodeTypeID = 7 AND NodeSubTypeID = 22"));
            // A node with ID 0 exists after the update.
            Assert.Equal("0", Query("SELECT ID FROM Node WHERE ID = 0"));
        }

        [Fact]
        public void EqualAbsoluteLampsOfTwoArticlesAreMergedIntoOneLamp()
        {
            // A second article with a lamp equal to the first one's.
            int secondArticleId;
            // A second article is saved with a lamp of the same name, flux and absolute photometry
            // as the constructor's lamp.
            using (var dba = new DBA(_path))
            {
                dba.OpenDBConnection();
                var lamp = new LampGeometry();
                lamp.SetName(0, "LED 830");
                lamp.LampData.Flux = 1000;
                lamp.LampData.IsAbsolutePhotometry = true;
                var article = new Article { InternalIdentifier = "TR-2" };
                article.SetName(0, "Second triangle");
                article.Geometries.Add(lamp);
                secondArticleId = dba.SaveSimpleLuminaire(article, true);
            }

            var updater = new DatabaseStructureUpdater();
            // As in the first update fact, the static flag is on only for this run.
            DBA.RunAbsoluteEquipmentFixer = true;
            try
            {
                Assert.True(updater.UpdateDatabase(_path));
            }
            finally
            {
                DBA.RunAbsoluteEquipmentFixer = false;
            }

            Assert.Empty(updater.GetErrors());
            // A single node of type 1, subtype 2 remains in the whole database.
            Assert.Equal("1", Query("SELECT Count(*) FROM Node WHERE NodeTypeID = 1 AND NodeSubTypeID = 2"));
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            {
                // Both articles now point at the same lamp ID.
                int lampId = Assert.Single(dba.GetLuminaireUsingFileCache(_articleId).GetLamps()).ID;
                Assert.Equal(lampId, Assert.Single(dba.GetLuminaireUsingFileCache(secondArticleId).GetLamps()).ID);
            }
        }

        [Fact]
        public void LumSearchXmlIsImportedAndReadBackWithAnArticleValue()
        {
            // The XML holds one group with a German name, a numeric range attribute with an
            // English name, and a tagging attribute with one tag.
            string xml = Path.Combine(Folder, "LumSearch.xml");
            System.IO.File.WriteAllText(xml,
                "<LumSearch><ArticleAttributeGroups><ArticleAttributeGroup Id=\"1\" ReplicationId=\"grp-light\"><InternalName>Light</InternalName>" +
                "<LocalizedNames><Name><Locale>de</Locale><Text>Licht</Text></Name></LocalizedNames></ArticleAttributeGroup></ArticleAttributeGroups>" +
                "<ArticleAttributes><NumericArticleAttribute Id=\"10\" ReplicationId=\"attr-flux\"><AttributeGroupId>1</AttributeGroupId>" +
                "<InternalName>Flux</InternalName><RangeBehaviour>Range</RangeBehaviour><LocalizedNames><Name><Locale>en</Locale><Text>Luminous flux</Text></Name></LocalizedNames></NumericArticleAttribute>" +
                "<TaggingArticleAttribute Id=\"11\" ReplicationId=\"attr-mounting\"><AttributeGroupId>1</AttributeGroupId><InternalName>Mounting</InternalName>" +
                "<Details><Tag Id=\"12\" ReplicationId=\"attr-ceiling\"><InternalName>Ceiling</InternalName></Tag></Details></TaggingArticleAttribute></ArticleAttributes></LumSearch>");

            // The importer takes source and target as file paths and writes into the catalogue.
            new LumSearchXmlImporter { SourceFile = xml, TargetFile = _path }.ImportXml();

            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            {
                // The group is looked up by its replication id.
                AttributeGroup group = dba.LumsearchDataAccess.GetLocalizedGroupAttributeInitData("grp-light", false);
                Assert.Equal("Light", group.GroupDisplayName);
                // The locale de is stored under 1031, just as en is stored under 2057 below.
                Assert.Equal(new KeyValuePair<int, string>(1031, "Licht"), Assert.Single(group.Translations));
                // The tagging attribute and its tag are listed flat after the numeric one and both
                // are typed Tagged. Display names are the internal names, not the translations.
                Assert.Equal(new[] { "10 Range Flux", "11 Tagged Mounting", "12 Tagged Ceiling" }, group.Attributes.Select(a => $"{a.Id} {a.Type} {a.LocalizedDisplayName}"));
                Assert.Equal(new KeyValuePair<int, string>(2057, "Luminous flux"), Assert.Single(group.Attributes[0].Translations));

                ArticleAttribute flux = group.Attributes[0];
                // Min and Max are given swapped; after the save they read back in order, 800 to
                // 2000.
                flux.Data = new RangeValue { Min = 2000, Max = 800 };
                // The value is marked as a confirmed change before it is saved for the
                // constructor's article.
                flux.DataState = DataState.ConfirmedChange;
                Assert.True(dba.LumsearchDataAccess.SaveAttributeData(flux, _articleId));
                var stored = (RangeValue)dba.LumsearchDataAccess.GetLocalizedAttributeInitData("attr-flux", _articleId, false).Data;
                Assert.Equal((800, 2000), (stored.Min, stored.Max));
            }
        }

        [Fact]
        public void RepairAndCompactLeavesASmallerDatabaseWithTheSameData()
        {
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            {
                // One parameter of 1 << 20 = 1,048,576 bytes, whose name matches the [Content:]
                // placeholder.
                var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> { new("Content", OleDbType.Binary, new byte[1 << 20]) };
                // The blob goes into a scratch table that is dropped right away, so the file keeps
                // the freed space until it is compacted.
                dba.ExecuteDBNonQuery("CREATE TABLE Scratch (Content LONGBINARY)");
                dba.ExecuteDBNonQuery("INSERT INTO Scratch (Content) VALUES ([Content:])", parameters, false);
                dba.ExecuteDBNonQuery("DROP TABLE Scratch");
            }
            long before = new FileInfo(_path).Length;

            using (var dba = new DBA(_path))
            {
                // Compaction is given a time span of one minute.
                dba.RepairAndCompactDatabase(TimeSpan.FromMinutes(1));
            }

            // The file must shrink by more than 1 << 19 = 524,288 bytes, half the blob, and no
            // .BAK copy may remain beside it.
            Assert.True(new FileInfo(_path).Length < before - (1 << 19));
            Assert.False(System.IO.File.Exists(_path + ".BAK"));
            using (var dba = new DBA(_path))
            using (new DbaConnectionScope(dba))
            {
                Article article = dba.GetLuminaireUsingFileCache(_articleId);
                // The constructor's article still reads as Triangle, TR-1, with one lamp of flux
                // 1000.
                Assert.Equal("Triangle TR-1 1000", $"{article.GetName(0)} {article.InternalIdentifier} {Assert.Single(article.GetLamps()).LampData.Flux}");
            }
        }
    }
}
