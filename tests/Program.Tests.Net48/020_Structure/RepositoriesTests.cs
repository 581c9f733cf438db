using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using Dial.Data.OleDatabases;
using Structure;
using Information = Structure.Information;
using StructureEnums;
using StructureRepositories;
using Xunit;

namespace Program.Tests.Net48.Structure
{
    /// <summary>
    /// The repositories of accessories, modules, hierarchies, regions, the database's status and
    /// label, filters, photometries and attributes, through DBA on a database made from the template.
    /// </summary>
    public class RepositoriesTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly DBA _dba;

        public RepositoriesTests()
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, "Catalogue.dxb");
            DBA.CreateDatabaseFromTemplate(path);
            _dba = new DBA(path);
            _dba.OpenDBConnection();
        }

        public void Dispose()
        {
            _dba.Dispose();
            Directory.Delete(_folder, true);
        }

        private static T Named<T>(T node, string name, int type = (int)LanguageDependentInfoTypes.Name, int langID = 0) where T : BasicObject
        {
            node.LangDepInfos.Add(new LanguageDependentInformation { DialDefined = 1, InformationTypeID = type, LangID = langID, Content = name });
            return node;
        }

        private static string NameOf(BasicObject node) => node.LangDepInfos.Single().Content;

        private static IEnumerable<string> Names(DataTable table) => table.Rows.Cast<DataRow>().Select(row => (string)row["Name"]);

        private int SaveArticle(string number, params Geometry[] geometries)
        {
            var article = new Article { InternalIdentifier = number, Manufacturer = "Contoso Lighting" };
            article.SetName(0, "Luminaire " + number);
            foreach (Geometry geometry in geometries)
            {
                geometry.LinkOnly = true;
                article.Geometries.Add(geometry);
            }
            return _dba.SaveSimpleLuminaire(article, true);
        }

        [Fact]
        public void AccessoriesOfAnArticleAreAddedCombinedReadAndRemoved()
        {
            int article = SaveArticle("DL-100");
            int lens = _dba.SaveAccessoryLuminaire(Named(new Accessory(), "Lens"), false);
            int louvre = _dba.SaveAccessoryLuminaire(Named(new Accessory(), "Louvre"), false);

            int combi = _dba.SaveAccessoryCombination(new List<int> { louvre, lens }, false, false);
            Assert.Equal(combi, _dba.SaveAccessoryCombination(new List<int> { lens, louvre }, false, false));
            Assert.Equal(new List<int> { lens, louvre }, _dba.GetAccessoriesFromCombination(combi, false));
            var modifications = new ModificationCombi { Modifications = { Named(new Modification(), "Flux 90 %") } };
            int modCombi = _dba.SaveModificationCombi(AccessoryProductType.Luminaire, modifications, false);
            Assert.True(_dba.SaveAccessoryCombiModification(article, combi, modCombi, false));

            Assert.True(_dba.HasAccessoryCombination(article, combi, false));
            Assert.False(_dba.HasAccessoryCombination(AccessoryProductType.Lamp, article, combi, false));
            Assert.Equal(new List<int> { combi }, _dba.GetAccessoryCombinationsFromSelectedLuminaire(article, false));
            Assert.Equal(1, _dba.GetAccessoryCombinationUseCount(combi, false));
            Assert.Equal("Flux 90 %", NameOf(_dba.GetModificationCombi(_dba.GetModificationNodeId(article, combi, false), false).Modifications.Single()));
            Assert.Equal("Lens", NameOf(_dba.GetAccessory(lens, false)));
            Assert.Equal(new List<int> { article }, _dba.GetArticlesToAccessory(lens, false));
            using (DataTable list = _dba.GetAccessoryList(0, false))
            {
                Assert.Equal(new[] { "Lens", "Louvre" }, Names(list));
                Assert.Equal(new[] { 1, 1 }, list.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["Used"])));
            }
            // A product type the code does not know.
            Assert.Throws<NotImplementedException>(() => _dba.GetAccessoryCombinationUseCount((AccessoryProductType)2, combi, false));

            _dba.DeleteAccessoryCombination(article, combi, false, true, false);
            Assert.False(_dba.HasAccessoryCombination(article, combi, false));
            Assert.Null(_dba.GetModificationCombi(modCombi, false));
            Assert.Equal(new List<int> { lens, louvre }, _dba.GetAccessoriesFromCombination(combi, false));

            _dba.DeleteAccessory(lens, false);
            Assert.Empty(_dba.GetAccessoriesFromCombination(combi, false));
            Assert.Equal(new[] { "Louvre" }, Names(_dba.GetAccessoryList(0, false)));
            Assert.Equal(new[] { "Lens" }, Names(_dba.GetDeletedAccessoriesList(0, false)));
        }

        [Fact]
        public void AnArticlesModuleIsReadWithItsChannelsAndLamps()
        {
            var lamp = new LampGeometry();
            lamp.SetName(0, "LED 830");
            lamp.LampData.Power = 10;
            Assert.NotEqual(-1, _dba.SaveLamp(lamp, true));
            lamp.LinkOnly = true;
            var module = Named(new Module { NodeSubType = (int)NodeSubTypes.cModuleSimple, SizeX = 0.3 }, "Strip");
            module.Infos.Add(new Information { DialDefined = 1, InformationTypeID = (int)InfoTypes.TotalLoad, NumericContent = 20 });
            module.Channels.Add(Named(new Channel { Geometries = { new Equipment(-1, 2, 20), lamp } }, "Warm white"));
            int moduleId = _dba.SaveModule(module);
            int article = SaveArticle("LS-200", new Module { ID = moduleId });

            Module read = Assert.Single(_dba.GetLuminaireUsingFileCache(article, 0).Geometries.OfType<Module>());
            Assert.Equal(("Strip", 0.3, 20.0), (read.GetName(0), read.SizeX, read.TotalLoad));
            Channel channel = Assert.Single(read.Channels);
            Assert.Equal("Warm white", NameOf(channel));
            Assert.Equal(("LED 830", 2), (channel.Lamp.GetName(0), channel.Equipment.NoLamps));
            Assert.Equal(new List<int> { moduleId }, _dba.SearchModuleNodes(article, false));
            Assert.Equal(channel.ID, Assert.Single(_dba.GetChannelList(moduleId, 0, false)).ID);
            Assert.Equal(1, Convert.ToInt32(_dba.GetModuleList(0, false).Rows[0]["Used"]));
            Assert.Single(_dba.GetRelativeModules(0, false).Rows);
            Assert.Empty(_dba.GetAbsoluteModules(0, false).Rows);

            // A channel's lamp that is not in the database: nothing is saved, and DBA reports it.
            var missing = new LampGeometry { ID = lamp.ID + 1000, LinkOnly = true };
            var broken = new Module { Channels = { new Channel { Geometries = { missing } } } };
            var failures = new List<DBAEventArgs>();
            _dba.OperationFailed += (sender, args) => failures.Add(args);
            Assert.Equal(-1, _dba.SaveModule(broken));
            Assert.Equal(2, Assert.Single(failures).MessageCode);
            Assert.Equal(-1, broken.ID);
            Assert.Single(_dba.GetModuleList(0, false).Rows);

            _dba.DeleteModule(moduleId, false);
            Assert.Empty(_dba.GetModuleList(0, false).Rows);
            Assert.Equal(new[] { "Strip" }, Names(_dba.GetDeletedModuleList(0, false)));
        }

        [Fact]
        public void AHierarchyKeepsItsItemsAndGroupsAndLeavesRemovedItemsUnassigned()
        {
            int indoorGroup = _dba.CreateNewNode((int)NodeType.Group, 0, string.Empty);
            int bollardGroup = _dba.CreateNewNode((int)NodeType.Group, 0, string.Empty);
            var hierarchy = new Hierarchy { LanguageID = 1031 };
            hierarchy.Items.Add(Named(new Hierarchy { GroupIds = { indoorGroup } }, "Innen", langID: 1031));
            var outdoor = Named(new Hierarchy(), "Aussen", langID: 1031);
            outdoor.Items.Add(Named(new Hierarchy { GroupIds = { bollardGroup } }, "Poller", langID: 1031));
            hierarchy.Items.Add(outdoor);
            int id = _dba.SaveHierarchy(hierarchy, NodeSubTypes.Default, false);

            Hierarchy read = _dba.GetHierarchyByLangID(1031, NodeSubTypes.Default, false);
            Assert.Equal(id, read.ID);
            Assert.Equal(new[] { "Innen", "Aussen" }, read.Items.Select(NameOf));
            Assert.Equal("Poller", NameOf(read.Items[1].Items.Single()));
            Assert.Equal(read.Items.Select(item => item.ID), _dba.GetHierarchyChildIds(id, false));
            Assert.Equal(new List<int> { indoorGroup, bollardGroup }, _dba.GetGroupsUsedInHierarchies(false));
            // No hierarchy in that language.
            Assert.Null(_dba.GetHierarchyByLangID(1033, NodeSubTypes.Default, false));

            read.Items.RemoveAt(1);
            _dba.SaveHierarchy(read, NodeSubTypes.Default, false);
            Assert.Equal(new List<int> { outdoor.ID }, _dba.GetUnassignedTopHierarchyItems(false));
            Assert.Equal(new List<int> { outdoor.ID, outdoor.Items[0].ID }, _dba.GetUnassignedHierarchyItems(false));
            _dba.DeleteHierarchyItemsByID(_dba.GetUnassignedHierarchyItems(false), false);
            Assert.Empty(_dba.GetUnassignedHierarchyItems(false));
            Assert.Equal(new List<int> { indoorGroup }, _dba.GetGroupsUsedInHierarchies(false));

            _dba.DeleteHierarchy(id, false);
            Assert.Null(_dba.GetHierarchy(id, false));
            Assert.Empty(_dba.GetGroupsUsedInHierarchies(false));
        }

        [Fact]
        public void RegionsHoldTheirCountriesAndTheArticlesAssignedToThem()
        {
            var switzerland = Named(new Country { CountryCode = "CH" }, "Switzerland");
            var germany = Named(new Country { CountryCode = "DE" }, "Germany");
            _dba.SaveCountry(switzerland);
            _dba.SaveCountry(germany);
            var dach = Named(new Region { Countries = { switzerland, germany } }, "DACH", (int)InformationType.RegionName);
            _dba.SaveRegion(dach);
            var article = new Article { InternalIdentifier = "DL-100", Regions = { dach } };
            int articleId = _dba.SaveSimpleLuminaire(article, true);

            Region region = Assert.Single(_dba.GetAllRegions(false));
            Assert.Equal("DACH", region.GetName(0));
            Assert.Equal(new[] { "CH", "DE" }, region.Countries.Select(country => country.CountryCode).OrderBy(code => code));
            Assert.Empty(Assert.Single(_dba.GetAllRegionsWithoutCountries(false)).Countries);
            Assert.Equal("DACH", Assert.Single(_dba.GetLuminaireUsingFileCache(articleId, 0).Regions).GetName(0));
            Assert.Equal(new[] { articleId }, _dba.GetAllRegionalizedArticleNodeIds(false));
            Assert.Equal("Germany", NameOf(_dba.GetCountriyById(germany.ID, false)));

            _dba.SaveRegion(Named(new Region { NodeType = (int)NodeTypes.Template, Countries = { switzerland } }, "Alps", (int)InformationType.RegionName));
            Assert.Equal("Alps", Assert.Single(_dba.GetTemplateRegions()).GetName(0));
            _dba.CopyRegionsFromTemplate();
            Assert.Equal(new[] { "DACH", "Alps" }, _dba.GetAllRegions(false).Select(r => r.GetName(0)));

            // A country a region holds and a region an article holds are not deleted.
            Assert.Throws<InvalidOperationException>(() => _dba.DeleteCountry(germany, false));
            Assert.Throws<InvalidOperationException>(() => _dba.DeleteRegion(region, false));
            _dba.DeleteRegionAssignments(region, false);
            _dba.DeleteRegion(region, false);
            _dba.DeleteCountry(germany, false);
            Assert.Null(_dba.GetRegionById(region.ID, false));
            Assert.Equal(new[] { "CH" }, _dba.GetAllCountries().Select(country => country.CountryCode));
        }

        [Fact]
        public void StatusPropertiesAreReadAsTheUpdatersReadThemAndUsersAreKept()
        {
            // 001 reads DBTimestamp through DBA, 006 straight from the _DatabaseStatus table.
            Assert.Equal(0L, Convert.ToInt64(_dba.GetDatabaseStatus("DBTimestamp", false)));
            _dba.SetDataBaseStatus("DBTimestamp", "20240501", false);
            _dba.SetDataBaseStatus("EnumVersion", "3.11.2.0", false);
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> { new OleDatabaseCommandParameter("PropertyName:", OleDbType.VarChar, "DBTimestamp") };
            DataTable status = _dba.ExecuteDBQuery("SELECT [Value] FROM [_DatabaseStatus] WHERE ([_DatabaseStatus].[Property] = [PropertyName:]);", parameters);
            Assert.Equal(20240501L, long.Parse(Assert.Single(status.Rows.Cast<DataRow>())["Value"].ToString()));
            Assert.Equal("3.11.2.0", _dba.GetDatabaseStatus("EnumVersion", false));
            Assert.Equal(29, DatabaseStructureUpdater.GetIncrementalDatabaseVersion(_dba, false));
            Assert.Null(_dba.GetDatabaseStatus("NoSuchProperty", false));

#pragma warning disable SYSLIB0011, CS0618
            _dba.CreateUser("editor", "secret");
            _dba.ChangeUserPassword("editor", "other");
            Assert.Throws<InvalidOperationException>(() => _dba.ChangeUserPassword("nobody", "secret"));
            Assert.Equal("editor", Assert.Single(_dba.GetUserTable().Rows.Cast<DataRow>())["UserName"]);
#pragma warning restore SYSLIB0011, CS0618
            Assert.True(_dba.DeleteUser("editor"));
            Assert.False(_dba.DeleteUser("editor"));

            CheckInfo check = _dba.CheckDBStructure(null, null);
            Assert.True(check.Result, check.Message);
            Assert.True(_dba.ClearAllTablesInOldDB(false) > 0);
            Assert.Null(_dba.GetDatabaseStatus("DBTimestamp", false));
        }

        [Fact]
        public void TheDatabaseLabelIsSetOverwrittenAndDeleted()
        {
            Assert.Null(_dba.GetDatabaseLabel(false));
            _dba.SetDatabaseLabel(new DatabaseLabel { InternalName = "Indoor", Label = "Indoor luminaires" }, false);
            _dba.SetDatabaseLabel(new DatabaseLabel { InternalName = "Indoor", Label = "Innenleuchten" }, false);

            DatabaseLabel label = _dba.GetDatabaseLabel(false);
            Assert.Equal(("Indoor", "Innenleuchten"), (label.InternalName, label.Label));
            _dba.DeleteDatabaseLabel(false);
            Assert.Null(_dba.GetDatabaseLabel(false));
        }

        [Fact]
        public void AFilterIsSavedListedReadWithItsArticleAndMarkedDeleted()
        {
            var filter = new Filter { SizeX = 0.1 };
            filter.SetName(0, "Red filter");
            int id = _dba.SaveFilter(filter, false);
            int article = SaveArticle("SP-300", new Filter { ID = id });

            Filter read = Assert.Single(_dba.GetLuminaireUsingFileCache(article, 0).Geometries.OfType<Filter>());
            Assert.Equal(("Red filter", 0.1), (read.GetName(0), read.SizeX));
            Assert.False(string.IsNullOrEmpty(read.UpdateGUID));
            Assert.Equal(1, Convert.ToInt32(_dba.GetFilterList(0, false).Rows[0]["Used"]));
            // The article is no filter.
            Assert.Null(_dba.GetFilter(article, false));

            _dba.DeleteFilter(id, false);
            Assert.Empty(_dba.GetFilterList(0, false).Rows);
            Assert.Equal(new[] { "Red filter" }, Names(_dba.GetDeletedFilterList(0, false)));
        }

        [Fact]
        public void PhotometryDataIsSavedAndUpdatedAndMaintenanceFactorsAreShared()
        {
            var mf = new PhotometryMF { MaintenanceInterval = 3, MFVeryClean = 0.95, MFClean = 0.9, MFNormal = 0.85, MFDirty = 0.8 };
            Assert.Equal(-1, _dba.CheckPhotometryMFInDB(mf, false));
            var leo = new PhotometricGeometry
            {
                NodeSubType = (int)NodeSubTypes.PhotometricDataTable,
                PhotoData = new PhotometryData { PosZ = -0.02, RotZ = 90, FluxCorrectionFactor = 1 },
                PhotometryMFs = new List<PhotometryMF> { mf }
            };
            int leoId = _dba.SaveGeometry(leo, false);
            Assert.Equal(mf.ID, _dba.CheckPhotometryMFInDB(new PhotometryMF { MaintenanceInterval = 3, MFVeryClean = 0.95, MFClean = 0.9, MFNormal = 0.85, MFDirty = 0.8 }, false));

            leo.PhotoData.RotZ = 45;
            Assert.Equal(leo.PhotoData.ID, _dba.SavePhotometryData(leo.PhotoData, false));
            Assert.Equal((-0.02, 45.0), (_dba.GetPhotoData(leoId, false).PosZ, _dba.GetPhotoData(leoId, false).RotZ));

            // A row id that is not in the table.
            var message = Assert.Throws<Exception>(() => _dba.SavePhotometryData(new PhotometryData { ID = leo.PhotoData.ID + 100 }, false)).Message;
            Assert.Equal("Save PhotometryData failed", message);
        }

        [Fact]
        public void AttributesAreAddedListedInTheirOrderChangedAndDeleted()
        {
            IAttributeRepository attributes = _dba.GetAttributeRepository();
            var width = new DynamicAttribute { Name = "Width", TypeNumber = 3, SortIndex = 2, ProductPart = "Housing" };
            var colour = new DynamicAttribute { Name = "Colour", TypeName = "text1", SortIndex = 1 };
            attributes.Upsert(width, false);
            attributes.Upsert(colour, false);

            Assert.Equal(new[] { "Colour", "Width" }, attributes.GetAll(false).Select(attribute => attribute.Name));
            DynamicAttribute read = attributes.GetById(width.ID, false);
            Assert.Equal(("text3", 3, "Housing"), (read.TypeName, read.TypeNumber, read.ProductPart));
            read.ProductPart = "Cover";
            attributes.Upsert(read, false);
            Assert.Equal("Cover", attributes.GetById(width.ID, false).ProductPart);

            attributes.Delete(colour, false);
            // No attribute of that id any more.
            Assert.Null(attributes.GetById(colour.ID, false));
            Assert.Equal("Width", Assert.Single(attributes.GetAll(false)).Name);
        }
    }
}
