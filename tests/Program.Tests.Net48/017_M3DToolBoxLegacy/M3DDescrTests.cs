/*
 * Round-trips an M3D description through a file. An M3D with a size and one LEO with a name and
 * size is saved, then loaded into a new instance, and the loaded sizes and name must match. Sizes
 * travel as object arrays, and the LEO is reached by casting to ILEODescr and indexing LEODescrs
 * as an IStaticCollection.
 */
using System.IO;
using Dial.Ralneren.M3DToolBox;
using Xunit;

namespace Program.Tests.Net48.M3DToolBoxLegacy
{
    public class M3DDescrTests : TestFolder
    {
        [Fact]
        public void AnM3DBuiltThroughTheFacadeLoadsBackWithItsLeo()
        {
            var path = Path.Combine(Folder, "panel.m3d");
            var m3d = new M3DDescr { Size = new object[] { 0.6, 0.3, 0.1 } };
            var leo = (ILEODescr)m3d.AddLEODescr();
            leo.Name = "LEO 1";
            leo.Size = new object[] { 0.5, 0.2, 0.0 };
            m3d.SaveFile(path);

            var loaded = new M3DDescr();
            loaded.LoadFile(path);
            // Index 0 is the only LEO that was added.
            var loadedLeo = (ILEODescr)((IStaticCollection)loaded.LEODescrs)[0];
            Assert.Equal(new object[] { 0.6, 0.3, 0.1 }, (object[])loaded.Size);
            Assert.Equal("LEO 1", loadedLeo.Name);
            Assert.Equal(new object[] { 0.5, 0.2, 0.0 }, (object[])loadedLeo.Size);
        }
    }
}
