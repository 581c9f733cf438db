/*
 * Each test saves nodes of one kind through Dba, reads them back by id, by list or through an
 * article, and then deletes them or marks them deleted. The tests check the lists of live and
 * deleted items that follow, and some also check the errors and failure events raised on bad
 * input. Named, NameOf and Names attach one language-dependent name to a node, read back a node's
 * only such record, and take the Name column out of a list table. SaveArticle saves an article
 * that links to nodes saved earlier, so the accessory, module, filter and region tests can read
 * their node back through an article.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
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
    public class RepositoriesTests : TestCatalogue
    {
        /// <summary>
        /// Adds one language-dependent record, by default of the Name type in language 0, and
        /// returns the same node so that it can be used inside initialisers. NameOf relies on there
        /// being exactly one such record, because Single throws otherwise.
        /// </summary>
        private static T Named<T>(T node, string name, int type = (int)LanguageDependentInfoTypes.Name, int langID = 0) where T : BasicObject
        {
            node.LangDepInfos.Add(new LanguageDependentInformation { DialDefined = 1, InformationTypeID = type, LangID = langID, Content = name });
            return node;
        }

        private static string NameOf(BasicObject node) => node.LangDepInfos.Single().Content;

        /// <summary>
        /// Each Name cell is cast to string, so a list row with a null name would throw here.
        /// </summary>
        private static IEnumerable<string> Names(DataTable table) => table.Rows.Cast<DataRow>().Select(row => (string)row["Name"]);

        /// <summary>
        /// Every geometry passed is marked LinkOnly. The callers pass new objects carrying only the
        /// ID of a node saved before, so the article refers to that node. The method returns the
        /// article's node id.
        /// </summary>
        private int SaveArticle(string number, params Geometry[] geometries)
        {
            var article = new Article { InternalIdentifier = number, Manufacturer = "Contoso Lighting" };
            article.SetName(0, "Luminaire " + number);
            foreach (Geometry geometry in geometries)
            {
                geometry.LinkOnly = true;
                article.Geometries.Add(geometry);
            }
            return Dba.SaveSimpleLuminaire(article, true);
        }

        [Fact]
        public void AccessoriesOfAnArticleAreAddedCombinedReadAndRemoved()
        {
            int article = SaveArticle("DL-100");
            int lens = Dba.SaveAccessoryLuminaire(Named(new Accessory(), "Lens"), false);
            int louvre = Dba.SaveAccessoryLuminaire(Named(new Accessory(), "Louvre"), false);

            // The same two accessories given in the other order yield the same combination id.
            // Read back, they come in the order lens, louvre, not in the order they were given.
            int combi = Dba.SaveAccessoryCombination(new List<int> { louvre, lens }, false, false);
            Assert.Equal(combi, Dba.SaveAccessoryCombination(new List<int> { lens, louvre }, false, false));
            Assert.Equal(new List<int> { lens, louvre }, Dba.GetAccessoriesFromCombination(combi, false));
            var modifications = new ModificationCombi { Modifications = { Named(new Modification(), "Flux 90 %") } };
            // The modification combination is saved for luminaires and then attached to the pair
            // of article and accessory combination.
            int modCombi = Dba.SaveModificationCombi(AccessoryProductType.Luminaire, modifications, false);
            Assert.True(Dba.SaveAccessoryCombiModification(article, combi, modCombi, false));

            Assert.True(Dba.HasAccessoryCombination(article, combi, false));
            // The overload for AccessoryProductType.Lamp looks for the pair among lamps and finds
            // nothing, because the pair belongs to a luminaire.
            Assert.False(Dba.HasAccessoryCombination(AccessoryProductType.Lamp, article, combi, false));
            Assert.Equal(new List<int> { combi }, Dba.GetAccessoryCombinationsFromSelectedLuminaire(article, false));
            Assert.Equal(1, Dba.GetAccessoryCombinationUseCount(combi, false));
            Assert.Equal("Flux 90 %", NameOf(Dba.GetModificationCombi(Dba.GetModificationNodeId(article, combi, false), false).Modifications.Single()));
            Assert.Equal("Lens", NameOf(Dba.GetAccessory(lens, false)));
            Assert.Equal(new List<int> { article }, Dba.GetArticlesToAccessory(lens, false));
            // Used is 1 for both accessories, since each sits in the one combination that the one
            // article uses.
            using (DataTable list = Dba.GetAccessoryList(0, false))
            {
                Assert.Equal(new[] { "Lens", "Louvre" }, Names(list));
                Assert.Equal(new[] { 1, 1 }, list.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["Used"])));
            }
            // A product type the code does not know.
            Assert.Throws<NotImplementedException>(() => Dba.GetAccessoryCombinationUseCount((AccessoryProductType)2, combi, false));

            // With these flags, the article's link to the combination and its modification
            // combination are removed. The combination itself still holds both accessories.
            Dba.DeleteAccessoryCombination(article, combi, false, true, false);
            Assert.False(Dba.HasAccessoryCombination(article, combi, false));
            Assert.Null(Dba.GetModificationCombi(modCombi, false));
            Assert.Equal(new List<int> { lens, louvre }, Dba.GetAccessoriesFromCombination(combi, false));

            // Deleting an accessory takes it out of the combination and moves it from the
            // accessory list to the deleted list.
            Dba.DeleteAccessory(lens, false);
            Assert.Empty(Dba.GetAccessoriesFromCombination(combi, false));
            Assert.Equal(new[] { "Louvre" }, Names(Dba.GetAccessoryList(0, false)));
            Assert.Equal(new[] { "Lens" }, Names(Dba.GetDeletedAccessoriesList(0, false)));
        }

        [Fact]
        public void AnArticlesModuleIsReadWithItsChannelsAndLamps()
        {
            LampGeometry lamp = SaveLamp("LED 830", 10, 0);
            var module = Named(new Module { NodeSubType = (int)NodeSubTypes.cModuleSimple, SizeX = 0.3 }, "Strip");
            module.Infos.Add(new Information { DialDefined = 1, InformationTypeID = (int)InfoTypes.TotalLoad, NumericContent = 20 });
            // The channel holds an Equipment and the saved lamp. Read back, they appear as the
            // channel's Equipment with NoLamps 2 and as its Lamp "LED 830".
            module.Channels.Add(Named(new Channel { Geometries = { new Equipment(-1, 2, 20), lamp } }, "Warm white"));
            int moduleId = Dba.SaveModule(module);
            int article = SaveArticle("LS-200", new Module { ID = moduleId });

            // Read through the file cache, the article holds exactly one module. Its TotalLoad of
            // 20 comes from the TotalLoad information record added above.
            Module read = Assert.Single(Dba.GetLuminaireUsingFileCache(article, 0).Geometries.OfType<Module>());
            Assert.Equal(("Strip", 0.3, 20.0), (read.GetName(0), read.SizeX, read.TotalLoad));
            Channel channel = Assert.Single(read.Channels);
            Assert.Equal("Warm white", NameOf(channel));
            Assert.Equal(("LED 830", 2), (channel.Lamp.GetName(0), channel.Equipment.NoLamps));
            Assert.Equal(new List<int> { moduleId }, Dba.SearchModuleNodes(article, false));
            Assert.Equal(channel.ID, Assert.Single(Dba.GetChannelList(moduleId, 0, false)).ID);
            Assert.Equal(1, Convert.ToInt32(Dba.GetModuleList(0, false).Rows[0]["Used"]));
            // A module saved like this one is listed among the relative modules and not among the
            // absolute ones.
            Assert.Single(Dba.GetRelativeModules(0, false).Rows);
            Assert.Empty(Dba.GetAbsoluteModules(0, false).Rows);

            // A channel's lamp that is not in the database: nothing is saved, and DBA reports it.
            var missing = new LampGeometry { ID = lamp.ID + 1000, LinkOnly = true };
            var broken = new Module { Channels = { new Channel { Geometries = { missing } } } };
            var failures = new List<DBAEventArgs>();
            // The handler stays subscribed for the rest of the test. The failure carries
            // MessageCode 2, the module's ID is set to -1, and the module list still holds only
            // the first module.
            Dba.OperationFailed += (sender, args) => failures.Add(args);
            Assert.Equal(-1, Dba.SaveModule(broken));
            Assert.Equal(2, Assert.Single(failures).MessageCode);
            Assert.Equal(-1, broken.ID);
            Assert.Single(Dba.GetModuleList(0, false).Rows);

            // Deleting the module moves it to the deleted list under its name "Strip".
            Dba.DeleteModule(moduleId, false);
            Assert.Empty(Dba.GetModuleList(0, false).Rows);
            Assert.Equal(new[] { "Strip" }, Names(Dba.GetDeletedModuleList(0, false)));
        }

        [Fact]
        public void AHierarchyKeepsItsItemsAndGroupsAndLeavesRemovedItemsUnassigned()
        {
            // Two group nodes with no content serve as the targets of the hierarchy items'
            // GroupIds.
            int indoorGroup = Dba.CreateNewNode((int)NodeType.Group, 0, string.Empty);
            int bollardGroup = Dba.CreateNewNode((int)NodeType.Group, 0, string.Empty);
            // The root holds "Innen", linked to the indoor group, and "Aussen", which holds
            // "Poller", linked to the bollard group. The root's LanguageID 1031 is the key
            // GetHierarchyByLangID finds it by.
            var hierarchy = new Hierarchy { LanguageID = 1031 };
            hierarchy.Items.Add(Named(new Hierarchy { GroupIds = { indoorGroup } }, "Innen", langID: 1031));
            var outdoor = Named(new Hierarchy(), "Aussen", langID: 1031);
            outdoor.Items.Add(Named(new Hierarchy { GroupIds = { bollardGroup } }, "Poller", langID: 1031));
            hierarchy.Items.Add(outdoor);
            int id = Dba.SaveHierarchy(hierarchy, NodeSubTypes.Default, false);

            Hierarchy read = Dba.GetHierarchyByLangID(1031, NodeSubTypes.Default, false);
            Assert.Equal(id, read.ID);
            Assert.Equal(new[] { "Innen", "Aussen" }, read.Items.Select(NameOf));
            Assert.Equal("Poller", NameOf(read.Items[1].Items.Single()));
            // GetHierarchyChildIds returns the ids of the root's direct items in their order.
            Assert.Equal(read.Items.Select(item => item.ID), Dba.GetHierarchyChildIds(id, false));
            // Groups used anywhere in the tree are returned, including the group of the nested
            // Poller item.
            Assert.Equal(new List<int> { indoorGroup, bollardGroup }, Dba.GetGroupsUsedInHierarchies(false));
            // No hierarchy in that language.
            Assert.Null(Dba.GetHierarchyByLangID(1033, NodeSubTypes.Default, false));

            // Removing Aussen and saving leaves it stored but unassigned. It is then the only
            // unassigned top item, and together with its child Poller it forms the unassigned
            // items, in that order. Deleting those items drops the bollard group from the groups
            // in use.
            read.Items.RemoveAt(1);
            Dba.SaveHierarchy(read, NodeSubTypes.Default, false);
            Assert.Equal(new List<int> { outdoor.ID }, Dba.GetUnassignedTopHierarchyItems(false));
            Assert.Equal(new List<int> { outdoor.ID, outdoor.Items[0].ID }, Dba.GetUnassignedHierarchyItems(false));
            Dba.DeleteHierarchyItemsByID(Dba.GetUnassignedHierarchyItems(false), false);
            Assert.Empty(Dba.GetUnassignedHierarchyItems(false));
            Assert.Equal(new List<int> { indoorGroup }, Dba.GetGroupsUsedInHierarchies(false));

            // Deleting the hierarchy leaves its root unreadable and no group in use.
            Dba.DeleteHierarchy(id, false);
            Assert.Null(Dba.GetHierarchy(id, false));
            Assert.Empty(Dba.GetGroupsUsedInHierarchies(false));
        }

        [Fact]
        public void RegionsHoldTheirCountriesAndTheArticlesAssignedToThem()
        {
            var switzerland = Named(new Country { CountryCode = "CH" }, "Switzerland");
            var germany = Named(new Country { CountryCode = "DE" }, "Germany");
            Dba.SaveCountry(switzerland);
            Dba.SaveCountry(germany);
            // The region's name uses the RegionName information type rather than Name, which is
            // what GetName(0) reads for regions below.
            var dach = Named(new Region { Countries = { switzerland, germany } }, "DACH", (int)InformationType.RegionName);
            Dba.SaveRegion(dach);
            // The article holds the region in its Regions list from its first save, which makes it
            // the one regionalised article.
            var article = new Article { InternalIdentifier = "DL-100", Regions = { dach } };
            int articleId = Dba.SaveSimpleLuminaire(article, true);

            Region region = Assert.Single(Dba.GetAllRegions(false));
            Assert.Equal("DACH", region.GetName(0));
            Assert.Equal(new[] { "CH", "DE" }, region.Countries.Select(country => country.CountryCode).OrderBy(code => code));
            // GetAllRegionsWithoutCountries returns the same single region, but with an empty
            // Countries list.
            Assert.Empty(Assert.Single(Dba.GetAllRegionsWithoutCountries(false)).Countries);
            Assert.Equal("DACH", Assert.Single(Dba.GetLuminaireUsingFileCache(articleId, 0).Regions).GetName(0));
            Assert.Equal(new[] { articleId }, Dba.GetAllRegionalizedArticleNodeIds(false));
            Assert.Equal("Germany", NameOf(Dba.GetCountriyById(germany.ID, false)));

            // A region with NodeType Template is listed by GetTemplateRegions. After
            // CopyRegionsFromTemplate, GetAllRegions lists DACH followed by Alps.
            Dba.SaveRegion(Named(new Region { NodeType = (int)NodeTypes.Template, Countries = { switzerland } }, "Alps", (int)InformationType.RegionName));
            Assert.Equal("Alps", Assert.Single(Dba.GetTemplateRegions()).GetName(0));
            Dba.CopyRegionsFromTemplate();
            Assert.Equal(new[] { "DACH", "Alps" }, Dba.GetAllRegions(false).Select(r => r.GetName(0)));

            // A country a region holds and a region an article holds are not deleted.
            Assert.Throws<InvalidOperationException>(() => Dba.DeleteCountry(germany, false));
            Assert.Throws<InvalidOperationException>(() => Dba.DeleteRegion(region, false));
            // Only once the article's assignment is removed can the region be deleted, and only
            // once the region is gone can Germany, which it held, be deleted.
            Dba.DeleteRegionAssignments(region, false);
            Dba.DeleteRegion(region, false);
            Dba.DeleteCountry(germany, false);
            Assert.Null(Dba.GetRegionById(region.ID, false));
            Assert.Equal(new[] { "CH" }, Dba.GetAllCountries().Select(country => country.CountryCode));
        }

        [Fact]
        public void StatusPropertiesAreReadAsTheUpdatersReadThemAndUsersAreKept()
        {
            // 001 reads DBTimestamp through DBA, 006 straight from the _DatabaseStatus table.
            Assert.Equal(0L, Convert.ToInt64(Dba.GetDatabaseStatus("DBTimestamp", false)));
            // Values are written as strings. Read straight from _DatabaseStatus with a named
            // parameter, the DBTimestamp value parses back as a long.
            Dba.SetDataBaseStatus("DBTimestamp", "20240501", false);
            Dba.SetDataBaseStatus("EnumVersion", "3.11.2.0", false);
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> { new OleDatabaseCommandParameter("PropertyName:", OleDbType.VarChar, "DBTimestamp") };
            DataTable status = Dba.ExecuteDBQuery("SELECT [Value] FROM [_DatabaseStatus] WHERE ([_DatabaseStatus].[Property] = [PropertyName:]);", parameters);
            Assert.Equal(20240501L, long.Parse(Assert.Single(status.Rows.Cast<DataRow>())["Value"].ToString()));
            Assert.Equal("3.11.2.0", Dba.GetDatabaseStatus("EnumVersion", false));
            Assert.Equal(29, DatabaseStructureUpdater.GetIncrementalDatabaseVersion(Dba, false));
            // An unknown property reads as null rather than throwing.
            Assert.Null(Dba.GetDatabaseStatus("NoSuchProperty", false));

#pragma warning disable SYSLIB0011, CS0618
            // Changing the password of a user that does not exist throws. The user table then
            // holds only editor.
            Dba.CreateUser("editor", "secret");
            Dba.ChangeUserPassword("editor", "other");
            Assert.Throws<InvalidOperationException>(() => Dba.ChangeUserPassword("nobody", "secret"));
            Assert.Equal("editor", Assert.Single(Dba.GetUserTable().Rows.Cast<DataRow>())["UserName"]);
#pragma warning restore SYSLIB0011, CS0618
            // DeleteUser returns true when it removes the user and false when the user is already
            // gone.
            Assert.True(Dba.DeleteUser("editor"));
            Assert.False(Dba.DeleteUser("editor"));

            // CheckDBStructure called with nulls must pass, and its Message is shown if it does
            // not. ClearAllTablesInOldDB then returns a positive number and leaves no DBTimestamp
            // behind.
            CheckInfo check = Dba.CheckDBStructure(null, null);
            Assert.True(check.Result, check.Message);
            Assert.True(Dba.ClearAllTablesInOldDB(false) > 0);
            Assert.Null(Dba.GetDatabaseStatus("DBTimestamp", false));
        }

        [Fact]
        public void TheDatabaseLabelIsSetOverwrittenAndDeleted()
        {
            Assert.Null(Dba.GetDatabaseLabel(false));
            Dba.SetDatabaseLabel(new DatabaseLabel { InternalName = "Indoor", Label = "Indoor luminaires" }, false);
            // A second label with the same InternalName replaces the first, since the read returns
            // the second text.
            Dba.SetDatabaseLabel(new DatabaseLabel { InternalName = "Indoor", Label = "Innenleuchten" }, false);

            DatabaseLabel label = Dba.GetDatabaseLabel(false);
            Assert.Equal(("Indoor", "Innenleuchten"), (label.InternalName, label.Label));
            Dba.DeleteDatabaseLabel(false);
            Assert.Null(Dba.GetDatabaseLabel(false));
        }

        [Fact]
        public void AFilterIsSavedListedReadWithItsArticleAndMarkedDeleted()
        {
            var filter = new Filter { SizeX = 0.1 };
            filter.SetName(0, "Red filter");
            // The id that SaveFilter returns is linked into an article. The filter read back
            // through that article carries a non-empty UpdateGUID, although none was set here.
            int id = Dba.SaveFilter(filter, false);
            int article = SaveArticle("SP-300", new Filter { ID = id });

            Filter read = Assert.Single(Dba.GetLuminaireUsingFileCache(article, 0).Geometries.OfType<Filter>());
            Assert.Equal(("Red filter", 0.1), (read.GetName(0), read.SizeX));
            Assert.False(string.IsNullOrEmpty(read.UpdateGUID));
            Assert.Equal(1, Convert.ToInt32(Dba.GetFilterList(0, false).Rows[0]["Used"]));
            // The article is no filter.
            Assert.Null(Dba.GetFilter(article, false));

            // Deleting the filter moves it from the filter list to the deleted list.
            Dba.DeleteFilter(id, false);
            Assert.Empty(Dba.GetFilterList(0, false).Rows);
            Assert.Equal(new[] { "Red filter" }, Names(Dba.GetDeletedFilterList(0, false)));
        }

        [Fact]
        public void ControlGearTypeAndEmergencyBallastLumenFactorOfALampAreKeptWhenItIsReadAndSavedAgain()
        {
            var lamp = new LampGeometry();
            lamp.SetName(0, "T5 28 W");
            lamp.LampData.Power = 28;
            lamp.LampData.Flux = 2600;
            lamp.LampData.ControlGearType = "EVG";
            lamp.LampData.EmergencyBallastLumenFactor = 0.9;
            // With a stored spectrum: read without one, a lamp gets "Not assigned" (ID -1), which SaveLamp refuses.
            lamp.SpectrumRef = new Spectrum(Dba.GetNextFreeID("Spectrum"), "T5 840", "380 0.05\n580 0.9\n780 0.3", (int)SpectrumTypes.SPD);
            // The first save passes true and the later saves of the read-back lamp pass false.
            Dba.SaveLamp(lamp, true);

            LampGeometry read = Dba.GetLampUsingFileCache(lamp.ID);
            // Saving the read-back lamp returns its own ID. Querying the LampData row directly
            // then shows that the gear type and the lumen factor survived the read and the save.
            Assert.Equal(lamp.ID, Dba.SaveLamp(read, false));

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> { new OleDatabaseCommandParameter("ID", OleDbType.Integer, read.LampData.ID) };
            DataRow row = Assert.Single(Dba.ExecuteDBQuery("SELECT ControlGearType, EmergencyBallastLumenFactor FROM LampData WHERE ID = [ID:]", parameters).Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "EVG", 0.9 }, row.ItemArray);

            // With the catalogue cache on, a lamp read first without its groups is read with them next.
            int group = Dba.CreateNewNode((int)NodeType.Group, 0, string.Empty);
            // The group is linked by ID only and saved before the cache is switched on.
            read.Groups.Add(new Group { ID = group, LinkOnly = true });
            Dba.SaveLamp(read, false);
            Dba.UseCatalogueCache = true;
            Assert.Empty(Dba.GetLampWithoutGroups(lamp.ID, 0, false).Groups);
            Assert.Equal(group, Assert.Single(Dba.GetLampUsingFileCache(lamp.ID).Groups).ID);
        }

        [Fact]
        public void PhotometryDataIsSavedAndUpdatedAndMaintenanceFactorsAreShared()
        {
            var mf = new PhotometryMF { MaintenanceInterval = 3, MFVeryClean = 0.95, MFClean = 0.9, MFNormal = 0.85, MFDirty = 0.8 };
            // -1 means that no stored maintenance factor row has these five values yet.
            Assert.Equal(-1, Dba.CheckPhotometryMFInDB(mf, false));
            var leo = new PhotometricGeometry
            {
                NodeSubType = (int)NodeSubTypes.PhotometricDataTable,
                PhotoData = new PhotometryData { PosZ = -0.02, RotZ = 90, FluxCorrectionFactor = 1 },
                PhotometryMFs = new List<PhotometryMF> { mf }
            };
            int leoId = Dba.SaveGeometry(leo, false);
            // A new object with equal values finds the row saved with the geometry, whose ID that
            // save wrote back into mf.
            Assert.Equal(mf.ID, Dba.CheckPhotometryMFInDB(new PhotometryMF { MaintenanceInterval = 3, MFVeryClean = 0.95, MFClean = 0.9, MFNormal = 0.85, MFDirty = 0.8 }, false));

            leo.PhotoData.RotZ = 45;
            // Saving existing photometry data returns its own ID and changes RotZ while PosZ stays
            // -0.02.
            Assert.Equal(leo.PhotoData.ID, Dba.SavePhotometryData(leo.PhotoData, false));
            Assert.Equal((-0.02, 45.0), (Dba.GetPhotoData(leoId, false).PosZ, Dba.GetPhotoData(leoId, false).RotZ));

            // A row id that is not in the table.
            var message = Assert.Throws<Exception>(() => Dba.SavePhotometryData(new PhotometryData { ID = leo.PhotoData.ID + 100 }, false)).Message;
            Assert.Equal("Save PhotometryData failed", message);
        }

        [Fact]
        public void AttributesAreAddedListedInTheirOrderChangedAndDeleted()
        {
            IAttributeRepository attributes = Dba.GetAttributeRepository();
            // width gives only TypeNumber 3 and colour only TypeName. Read back, width has
            // TypeName "text3" alongside TypeNumber 3.
            var width = new DynamicAttribute { Name = "Width", TypeNumber = 3, SortIndex = 2, ProductPart = "Housing" };
            var colour = new DynamicAttribute { Name = "Colour", TypeName = "text1", SortIndex = 1 };
            attributes.Upsert(width, false);
            attributes.Upsert(colour, false);

            // Colour, with the lower SortIndex, is listed first although it was upserted second.
            Assert.Equal(new[] { "Colour", "Width" }, attributes.GetAll(false).Select(attribute => attribute.Name));
            DynamicAttribute read = attributes.GetById(width.ID, false);
            Assert.Equal(("text3", 3, "Housing"), (read.TypeName, read.TypeNumber, read.ProductPart));
            read.ProductPart = "Cover";
            // An upsert of an attribute that already has an ID changes it rather than adding
            // another, so GetAll holds only Width once Colour is deleted.
            attributes.Upsert(read, false);
            Assert.Equal("Cover", attributes.GetById(width.ID, false).ProductPart);

            attributes.Delete(colour, false);
            // No attribute of that id any more.
            Assert.Null(attributes.GetById(colour.ID, false));
            Assert.Equal("Width", Assert.Single(attributes.GetAll(false)).Name);
        }
    }
}
