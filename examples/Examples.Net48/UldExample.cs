// Example verb "uld": 003's ULD creator over the luminaire-data and photometry stand-ins.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Dial.PhotometrySuite.Import;
using LuminaireDataTools.Impl;
using UnifiedLuminaireDataTools.Abstract;

namespace Examples
{
    internal static partial class Program
    {
        // Creates a ULD product from a photometry file (LDT or IES), saves it as a ULD file, loads
        // that back through the creator and prints what was read.
        private static int Uld(string photometryFile, string uldFile)
        {
            // One creator reads the photometry file and also loads the saved ULD, and it is
            // disposed at the end.
            using (var creator = new UldCreator())
            {
                IUldProduct product;
                try
                {
                    // The path is made absolute first. Unreadable content throws ParserException.
                    // A result that is no IUldProduct leaves product null through the as cast, and
                    // the check below catches that.
                    product = creator.CreateFromFile(Path.GetFullPath(photometryFile)) as IUldProduct;
                }
                catch (ParserException e)
                {
                    Console.Error.WriteLine($"{photometryFile} cannot be read: {e.Message}");
                    return 2;
                }

                if (product == null)
                {
                    Console.Error.WriteLine($"{photometryFile} is no photometry file");
                    return 2;
                }

                // The saved bytes are loaded back through the same creator, so the printout shows
                // what survives a save and load.
                File.WriteAllBytes(uldFile, product.SaveToArray());
                var loaded = (IUldProduct)creator.CreateFromFile(Path.GetFullPath(uldFile));
                Console.WriteLine($"saved and loaded {uldFile}: manufacturer {loaded.Manufacturer}");
                foreach (var dataItem in loaded.DataItems)
                {
                    // When a data item has no texts, FirstOrDefault with ?. leaves the article
                    // number blank.
                    Console.WriteLine($"data item {dataItem.Texts.FirstOrDefault()?.ArticleNo} ({dataItem.Shape}) size: {Format(dataItem.Size)}");
                    foreach (var leo in dataItem.LightEmittingObjs)
                    {
                        var photometry = leo.PhotometricObject;
                        Console.WriteLine($"LEO '{leo.Name}' (shape {leo.Shape2D}) size: {Format(leo.Size)}, lamps: {string.Join(", ", leo.LampDatas.Select(l => $"{l.NoLamps} x {l.Texts.FirstOrDefault()?.Name} {l.TotalFlux.ToString(CultureInfo.InvariantCulture)} lm"))}");
                        // The counts are the lengths of the C and gamma angle arrays. The maximum
                        // is taken over all intensity values.
                        Console.WriteLine($"photometry {photometry.Symmetry}: {photometry.CAngles.Length} C-planes x {photometry.GAngles.Length} gamma angles, max {photometry.IntensityValues.Max().ToString(CultureInfo.InvariantCulture)} cd/klm");
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Joins X, Y and Z in the invariant culture, e.g. 0.2, 0.2 and 0.09 become "0.2 x 0.2 x
        /// 0.09".
        /// </summary>
        private static string Format(UldVector size)
            => string.Join(" x ", new[] { size.X, size.Y, size.Z }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
    }
}
