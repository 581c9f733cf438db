// Example verb "m3d": the legacy M3D facade (017) over the M3D toolbox (002).
using System;
using System.Globalization;
using Dial.Ralneren.M3DToolBox;

namespace Examples
{
    internal static partial class Program
    {
        // Builds an M3D through the facade: a data item (its size) with one LEO. Saves it to the
        // file, loads it back into a new descriptor and prints what was read; then the same for a
        // data item descriptor's size, over the file.
        private static int M3d(string path)
        {
            var m3d = new M3DDescr { Size = new object[] { 0.6, 0.3, 0.1 } };
            var leo = (ILEODescr)m3d.AddLEODescr();
            leo.Name = "LEO 1";
            leo.Shape2D = 1;
            leo.Size = new object[] { 0.5, 0.2, 0.0 };
            m3d.SaveFile(path);

            var loaded = new M3DDescr();
            loaded.LoadFile(path);
            var leos = (IStaticCollection)loaded.LEODescrs;
            var loadedLeo = (ILEODescr)leos[0];
            Console.WriteLine($"saved and loaded {path} (version {loaded.Version:X8})");
            Console.WriteLine($"data item size: {Format(loaded.Size)}");
            Console.WriteLine($"LEO '{loadedLeo.Name}' (shape {loadedLeo.Shape2D}) size: {Format(loadedLeo.Size)}");

            // The data item's own facade keeps its size in the model's transformation.
            var item = new DataItemDescr { Size = new object[] { 0.3, 0.3, 0.1 } };
            item.SaveFile(path);
            var loadedItem = new DataItemDescr();
            loadedItem.LoadFile(path);
            Console.WriteLine($"data item descriptor saved and loaded, size: {Format(loadedItem.Size)}");
            return 0;
        }

        private static string Format(object vector) =>
            string.Join(" x ", Array.ConvertAll((object[])vector, x => ((double)x).ToString(CultureInfo.InvariantCulture)));
    }
}
