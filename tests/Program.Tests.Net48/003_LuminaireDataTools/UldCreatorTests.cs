/*
 * Tests that UldCreator turns an EULUMDAT file into a ULD product that survives SaveToArray and a
 * reload through the same creator. They also test that a round luminaire, given with width 0,
 * becomes a circular data item and LEO. Lengths in the LDT are millimetres and come back in
 * metres: 600 gives 0.6.
 */
using System.IO;
using System.Linq;
using LuminaireDataTools.Impl;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.Photometry;
using Xunit;

namespace Program.Tests.Net48.LuminaireDataTools
{
    public class UldCreatorTests : TestFolder
    {
        /// <summary>EULUMDAT, symmetric to C0-C180: a luminaire of 600 x 300 x 50 mm, LEO 500 x 200 mm.</summary>
        private const string Ldt =
            "Example Lighting\n1\n2\n4\n90\n3\n45\nREP-7\nPanel 1\nPN-001\npanel.ldt\n2024-01-01\n" +
            "600\n300\n50\n500\n200\n0\n0\n0\n0\n100\n80\n1\n0\n" +
            "1\n2\nLED\n3000\n4000K\n80\n24\n" +
            "0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n" +
            "0\n90\n180\n270\n0\n45\n90\n" +
            "300\n200\n10\n310\n190\n5\n320\n180\n0\n";

        [Fact]
        public void ProductFromAnLdtIsSavedAsUldAndLoadsBack()
        {
            var ldt = Path.Combine(Folder, "panel.ldt");
            File.WriteAllText(ldt, Ldt);
            var uld = Path.Combine(Folder, "panel.uld");

            using (var creator = new UldCreator())
            {
                var product = (IUldProduct)creator.CreateFromFile(ldt);
                File.WriteAllBytes(uld, product.SaveToArray());

                // The saved file is read by the same creator, so this checks its ULD reading as
                // well as its LDT import.
                var loaded = (IUldProduct)creator.CreateFromFile(uld);
                Assert.Equal("Example Lighting", loaded.Manufacturer);
                var dataItem = loaded.DataItems.Single();
                Assert.Equal(Shape3dCodes.Rectangular, dataItem.Shape);
                Assert.Equal("PN-001", dataItem.Texts.Single().ArticleNo);
                // The luminaire's 600 mm length comes back as Y, while the LEO's 500 mm length
                // below comes back as X; both are checked to six decimals.
                Assert.Equal(0.6, dataItem.Size.Y, 6);
                var leo = dataItem.LightEmittingObjs.Single();
                Assert.Equal(0.5, leo.Size.X, 6);
                // Shape2D is 1 for this rectangular LEO; the round test expects 2.
                Assert.Equal(1, leo.Shape2D);
                Assert.Equal(3000, leo.LampDatas.Single().TotalFlux);
                var photometry = leo.PhotometricObject;
                // The photometry keeps the path of the LDT it was made from.
                Assert.Equal(ldt, photometry.Url);
                Assert.Equal(LdtSymmetry.C0C180Plane, photometry.Symmetry);
                // The planes the symmetry keeps (C0, C90, C180) and C270 mirrored from C90.
                Assert.Equal(new double[] { 300, 200, 10, 310, 190, 5, 320, 180, 0, 310, 190, 5 }, photometry.IntensityValues);
            }
        }

        [Fact]
        public void ARoundLuminaireGivesACircularDataItemAndLeoOfItsDiameter()
        {
            // Width 0: a luminaire of 200 mm diameter, 90 mm high, and a round luminous area of 150 mm.
            var ldt = Path.Combine(Folder, "round.ldt");
            // Only the five dimension lines change: length 200, width 0, height 90, luminous
            // length 150, luminous width 0.
            File.WriteAllText(ldt, Ldt.Replace("600\n300\n50\n500\n200\n", "200\n0\n90\n150\n0\n"));

            using (var creator = new UldCreator())
            {
                var dataItem = ((IUldProduct)creator.CreateFromFile(ldt)).DataItems.Single();
                Assert.Equal(Shape3dCodes.Circular, dataItem.Shape);
                // The diameter fills both X and Y: 200 mm gives 0.2 and 0.2, and the 90 mm height
                // gives 0.09.
                Assert.Equal(new[] { 0.2, 0.2, 0.09 }, new[] { dataItem.Size.X, dataItem.Size.Y, dataItem.Size.Z });
                var leo = dataItem.LightEmittingObjs.Single();
                Assert.Equal(2, leo.Shape2D);
                Assert.Equal(new[] { 0.15, 0.15 }, new[] { leo.Size.X, leo.Size.Y });
            }
        }

    }
}
