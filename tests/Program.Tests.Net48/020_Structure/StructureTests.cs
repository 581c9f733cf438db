/*
 * Saves complete articles through Dba and reads them back to check the repositories, the luminaire
 * tables, node lookup and the article cache. SaveArticle builds one article holding a lamp, a
 * photometric geometry with heights and one set of maintenance factors, a housing and an attached
 * file. It saves the article and returns its node id, and every test starts from such articles.
 * The cache tests switch UseCatalogueCache on only after saving, then read articles in a set order
 * and count entries, hits and misses.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Structure;
using File = Structure.File;
using StructureEnums;
using Xunit;

namespace Program.Tests.Net48.Structure
{
    public class StructureTests : TestCatalogue
    {
        /// <summary>
        /// number becomes both the internal identifier and the language-0 article number, and name
        /// becomes the language-0 name. The table test reads these back as InternalIdentifier,
        /// ArticleNumber and Content.
        /// </summary>
        private int SaveArticle(string name, string number)
        {
            var lamp = new LampGeometry();
            lamp.SetName(0, "LED 840");
            lamp.LampData.Power = 12.5;
            lamp.LampData.Flux = 1500;
            lamp.LampData.IsAbsolutePhotometry = true;

            var leo = new PhotometricGeometry { NodeSubType = (int)NodeSubTypes.PhotometricDataTable };
            leo.PhotoData = new PhotometryData { PosZ = -0.02, RotZ = 90, FluxCorrectionFactor = 1 };
            leo.CHeights = new GeometryHeightLEO { HeightC0 = 0.01, HeightC90 = 0.01, HeightC180 = 0.01, HeightC270 = 0.01 };
            leo.PhotometryMFs = new List<PhotometryMF> { new PhotometryMF { MaintenanceInterval = 3, MFVeryClean = 0.95, MFClean = 0.9, MFNormal = 0.85, MFDirty = 0.8 } };

            var housing = new Geometry { NodeSubType = (int)NodeSubTypes.LuminaireCase, SizeX = 0.6, SizeY = 0.6, SizeZ = 0.08 };

            var article = new Article { InternalIdentifier = number, Manufacturer = "Contoso Lighting" };
            article.SetName(0, name);
            article.SetNumber(0, number);
            article.Geometries.Add(lamp);
            article.Geometries.Add(leo);
            article.Geometries.Add(housing);
            article.Files.Add(new File("leaflet.pdf", Encoding.ASCII.GetBytes("%PDF-1.4 leaflet")));
            return Dba.SaveSimpleLuminaire(article, true);
        }

        [Fact]
        public void ArticleWithLampLeoGeometryAndFileIsReadBackThroughTheRepositories()
        {
            int id = SaveArticle("Downlight", "DL-100");

            Article article = Dba.GetLuminaireUsingFileCache(id, 0);

            Assert.Equal("Downlight", article.GetName(0));
            Assert.Equal("DL-100", article.GetNumber(0));
            Assert.Equal("DL-100", article.InternalIdentifier);
            LampGeometry lamp = Assert.Single(article.GetLamps());
            Assert.Equal("LED 840", lamp.GetName(0));
            Assert.Equal(1500, lamp.LampData.Flux);
            // The lamp's data row is linked under the lamp node: DBA finds that node as its parent
            // (the parent query joins NodeType and NodeSubType, which ImportEnums fills).
            Assert.True(Dba.ImportEnums());
            Assert.Equal(lamp.ID, Assert.Single(Dba.GetTopNodes(lamp.LampData.ID, (int)TableNames.LampData, false)).Id);
            var leo = Assert.Single(article.Geometries.OfType<PhotometricGeometry>());
            Assert.Equal(90, leo.PhotoData.RotZ);
            Assert.Equal(0.01, leo.CHeights.HeightC90);
            Assert.Equal(0.85, Assert.Single(leo.PhotometryMFs).MFNormal);
            Geometry housing = article.Geometries.Single(g => g.NodeSubType == (int)NodeSubTypes.LuminaireCase);
            Assert.Equal(0.08, housing.SizeZ);
            File file = Assert.Single(article.Files);
            Assert.Equal("leaflet.pdf", file.FileName);
            Assert.Equal("%PDF-1.4 leaflet", Encoding.ASCII.GetString(file.BinaryContent));
        }

        [Fact]
        public void AnArticleIsNeverReadWithoutItsGroupsOrItsMounting()
        {
            int id = SaveArticle("Downlight", "DL-100");
            // The article is read, given a group linked by ID and a mounting, and saved again with
            // false.
            Article article = Dba.GetSimpleLuminaire(id, 0);
            article.Groups.Add(new Group { ID = Dba.CreateNewNode((int)NodeType.Group, 0, string.Empty), LinkOnly = true });
            article.MountingNode = new Mounting { MountingType = 1 };
            Dba.SaveSimpleLuminaire(article, false);

            // The catalogue cache hands an article read for the ULD (without groups) to ULD reads only.
            Dba.UseCatalogueCache = true;
            Assert.Empty(Dba.GetUldReadyLuminaire(id, 0).Groups);
            Assert.Single(Dba.GetSimpleLuminaire(id, 0).Groups);

            // A mounting that cannot be read fails the read, which a save of the article would lose.
            Dba.UseCatalogueCache = false;
            // Nulling DefaultDistance in every mounting row makes the mounting unreadable. With
            // the cache off, the next read must throw.
            Dba.ExecuteDBNonQuery("UPDATE MountingInformation SET DefaultDistance = NULL", null, false);
            Assert.ThrowsAny<System.Exception>(() => Dba.GetSimpleLuminaire(id, 0));
        }

        [Fact]
        public void LuminaireTableListsEverySavedArticle()
        {
            SaveArticle("Downlight", "DL-100");
            SaveArticle("Spotlight", "SP-200");

            using (DataTable table = Dba.GetLuminaireTable())
            {
                // Each row is joined into identifier, name and number. Sorting makes the check
                // independent of the order in which the table returns its rows.
                var rows = table.Rows.Cast<DataRow>().Select(row => row["InternalIdentifier"] + " " + row["Content"] + " " + row["ArticleNumber"]);
                Assert.Equal(new[] { "DL-100 Downlight DL-100", "SP-200 Spotlight SP-200" }, rows.OrderBy(x => x));
            }
            // No status included or excluded: both articles (status 0) are listed.
            using (DataTable table = Dba.GetLuminaireTableByStatus(new List<ArticleStatus>(), new List<ArticleStatus>(), false))
            {
                Assert.Equal(new[] { "DL-100", "SP-200" }, table.Rows.Cast<DataRow>().Select(row => (string)row["InternalIdentifier"]).OrderBy(x => x));
            }
        }

        [Fact]
        public void NodeThatIsNotThereIsReportedAsNotFound()
        {
            int id = SaveArticle("Downlight", "DL-100");

            Assert.Equal(DBA.NodeResult.Success, Dba.AssertNodeInDB(id, (int)NodeTypes.Articles, (int)NodeSubTypes.Default));
            // id + 1000 serves as an id that no saved node has.
            Assert.Equal(DBA.NodeResult.NodeNotFound, Dba.AssertNodeInDB(id + 1000, (int)NodeTypes.Articles, (int)NodeSubTypes.Default));
        }

        [Theory]
        [InlineData(DBA.CacheStrategy.FIFO, 0)]
        [InlineData(DBA.CacheStrategy.LRU, 2)]
        [InlineData(DBA.CacheStrategy.LFU, 1)]
        public void FullArticleCacheDropsTheArticleItsStrategyChooses(DBA.CacheStrategy strategy, int dropped)
        {
            int[] ids = { SaveArticle("A", "1"), SaveArticle("B", "2"), SaveArticle("C", "3"), SaveArticle("D", "4") };
            Dba.UseCatalogueCache = true;
            Dba.ArticleCacheStrategy = strategy;
            Dba.ArticleCacheLimit = 3;

            // A, B and C are added in this order; then C is used twice, A twice and B once more:
            // A is the oldest, B the least used and C the longest unused. D then needs a place.
            foreach (int index in new[] { 0, 1, 2, 2, 2, 0, 0, 1, 3 })
            {
                Dba.GetSimpleLuminaire(ids[index], 0);
            }
            // Traced: A, B and C miss, C, C, A, A and B hit (5 hits), and D is the fourth miss,
            // which evicts one entry to stay at the limit of 3. Re-reading the two articles that
            // were kept adds 2 hits (7), and reading the dropped one is the fifth miss.
            Assert.Equal(3, Dba.ArticleCacheCount);
            Assert.Equal(5, Dba.ArticleCacheHits);

            foreach (int index in new[] { 0, 1, 2 }.Where(i => i != dropped))
            {
                Dba.GetSimpleLuminaire(ids[index], 0);
            }
            Assert.Equal(7, Dba.ArticleCacheHits);
            Dba.GetSimpleLuminaire(ids[dropped], 0);
            Assert.Equal(5, Dba.ArticleCacheMisses);
        }

        [Fact]
        public void RandomArticleCacheStaysWithinItsLimit()
        {
            int[] ids = { SaveArticle("A", "1"), SaveArticle("B", "2"), SaveArticle("C", "3") };
            Dba.UseCatalogueCache = true;
            Dba.ArticleCacheStrategy = DBA.CacheStrategy.Random;
            Dba.ArticleCacheLimit = 2;

            foreach (int id in ids)
            {
                Dba.GetSimpleLuminaire(id, 0);
            }

            Assert.Equal(2, Dba.ArticleCacheCount);
            Assert.Equal(3, Dba.ArticleCacheMisses);
        }
    }
}
