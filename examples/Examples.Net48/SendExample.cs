// The send verb: luminaire data (ULD) for the design program from a catalogue article (020's
// ULDEngine over 003, 007 and the design program's stand-ins).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DcfCommunication;
using DcfCommunication.Abstracts;
using LuminaireDataTools.Impl;
using Structure;
using StructureEnums;
using UnifiedLuminaireDataTools.Abstract;
using File = Structure.File;

namespace Examples
{
    internal static partial class Program
    {
        /// <summary>EULUMDAT of a 600 x 600 mm panel, symmetric to C0-C180, one LED of 3000 lm.</summary>
        private const string PanelLdt =
            "Contoso Lighting\n1\n2\n4\n90\n3\n45\nREP-7\nPanel\nPN-600\npanel.ldt\n2024-01-01\n" +
            "600\n600\n50\n580\n580\n0\n0\n0\n0\n100\n80\n1\n0\n" +
            "1\n1\nLED\n3000\n4000K\n80\n30\n" +
            "0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n0.5\n" +
            "0\n90\n180\n270\n0\n45\n90\n" +
            "300\n200\n10\n310\n190\n5\n320\n180\n0\n";

        // Writes a catalogue with two articles, one with a dark (invalid) photometry, the other with
        // a filter with its spectrum, and takes the article through the catalogue app's send path (DBA.GetLuminaireUsingFileCache,
        // ULDEngine.HasArticleInvalidPhotometries, ULDEngine.CreateULDAndSendToProject), asks whether
        // the manufacturer is valid, saves the luminaire data to a file (CreateULDAndSaveToFile, refused
        // by the same check) and prints the product ULDEngine creates (CreateULDAndReturnSafearray).
        private static int Send(string path)
        {
            // CreateCatalogue writes the template over any file at this path, so every run starts
            // from an empty catalogue.
            using (DBA dba = CreateCatalogue(path))
            {
                // A filter is a node of its own, saved with its spectrum, which a combination links.
                var filter = new Filter { SpectrumRef = new Spectrum(dba.GetNextFreeID("Spectrum"), "Amber", "380 0.05\n500 0.2\n580 0.9\n780 0.95") };
                filter.SetName(0, "Amber filter");
                // The ID that SaveFilter returns is kept on the filter before it is linked, so the
                // combination that SaveLuminaire builds refers to the saved node.
                filter.ID = dba.SaveFilter(filter, false);
                filter.LinkOnly = true;
                int panel = SaveLuminaire(dba, "Panel", "PN-600", PanelLdt, filter);
                // Take(42) keeps PanelLdt's first 42 lines, up to and including the tenth 0.5;
                // nine zero lines follow, so after that point the dark file holds no nonzero
                // value.
                int dark = SaveLuminaire(dba, "Dark panel", "PN-000", string.Join("\n", PanelLdt.Split('\n').Take(42)) + "\n0\n0\n0\n0\n0\n0\n0\n0\n0\n");
                string outbox = Dial.Communication.Net.Framework.OutboxFolder;
                string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RalneRen");
                Console.WriteLine($"outbox: {outbox}");
                Console.WriteLine($"ULDEngine log: {logFolder}/*UldEngine.log");

                // The article is read back from the database by the node id that
                // SaveSimpleLuminaire returned, so ULDEngine works on what was stored, with the
                // linked lamp and filter.
                Article article = dba.GetLuminaireUsingFileCache(panel, 2057);
                Console.WriteLine($"article {article.GetNumber(0)}: invalid photometries {ULDEngine.HasArticleInvalidPhotometries(article)}");
                // SaveLuminaire puts the filters next to the LEO in the top combination, so one
                // SelectMany level reaches them, and OfType drops the LEO itself.
                foreach (Filter readFilter in article.GeometryCombis.SelectMany(c => c.Geometries).OfType<Filter>())
                {
                    Console.WriteLine($"filter {readFilter.GetName(0)}: spectrum {readFilter.SpectrumRef.Label} ({readFilter.SpectrumRef.Content.Replace("\n", "; ")})");
                }
                // The outbox is counted before and after the send, so the printed difference
                // counts only what this call added, whatever earlier runs left there.
                int sent = UldFiles(outbox);
                ULDEngine.CreateULDAndSendToProject(article, false, true);
                Console.WriteLine($"CreateULDAndSendToProject: {UldFiles(outbox) - sent} ULD in the outbox; logged: {LastLogLine(logFolder, "Errormessage: ")}");

                using (var framework = new DcfFramework())
                {
                    // The reply counts as valid only when it exists, has a ManufName part, and
                    // that part's Valid flag reads true; a missing reply or part gives false.
                    bool valid = framework.SendMessageWithReply(framework.CreateMessageForManufValidRequest(article.Manufacturer.ToUpperInvariant()),
                        reply => reply != null && reply.TryGetPart("ManufName", out var part) && part.TryGetBoolPart("Valid", out bool v) && v);
                    Console.WriteLine($"manufacturer-valid request for {article.Manufacturer.ToUpperInvariant()}: valid {valid}");
                }

                string saved = Path.ChangeExtension(path, ".uld");
                // File.Delete does nothing when the file is absent, and deleting first makes the
                // existence check below reflect only this run's save.
                System.IO.File.Delete(saved);
                try
                {
                    ULDEngine.CreateULDAndSaveToFile(article, saved);
                }
                catch (InvalidOperationException e)
                {
                    // The refusal is printed rather than ending the verb, so the remaining steps
                    // still run.
                    Console.WriteLine($"CreateULDAndSaveToFile: {e.Message}");
                }

                Console.WriteLine($"{saved} written: {System.IO.File.Exists(saved)}");
                using (var creator = new UldCreator())
                {
                    // The returned bytes are parsed back into a product so that PrintUld can show
                    // what ULDEngine put into it.
                    creator.TryCreateUldFromBinary(ULDEngine.CreateULDAndReturnSafearray(article), out IUldProduct product);
                    PrintUld("CreateULDAndReturnSafearray", product);
                }

                Article darkArticle = dba.GetLuminaireUsingFileCache(dark, 2057);
                Console.WriteLine($"article {darkArticle.GetNumber(0)}: invalid photometries {ULDEngine.HasArticleInvalidPhotometries(darkArticle)}");
                // The same steps as for the panel, so the two articles' results can be compared
                // line by line.
                sent = UldFiles(outbox);
                ULDEngine.CreateULDAndSendToProject(darkArticle, false, true);
                Console.WriteLine($"CreateULDAndSendToProject: {UldFiles(outbox) - sent} ULD in the outbox; logged: {LastLogLine(logFolder, "Errormessage: ")}");
                // Only whether bytes came back is printed, because the dark article's product is
                // not parsed.
                Console.WriteLine($"CreateULDAndReturnSafearray: {(ULDEngine.CreateULDAndReturnSafearray(darkArticle) == null ? "null" : "bytes")}");
                dba.CloseDBConnection();
            }

            return 0;
        }

        // An article with a housing (the data item) and a light-emitting object with its photometry
        // file and, in a combination below it, an equipment with one lamp (saved first, then linked),
        // and the filters given.
        private static int SaveLuminaire(DBA dba, string name, string number, string ldt, params Filter[] filters)
        {
            // 0.6 x 0.6 x 0.05 m matches the 600 x 600 x 50 mm luminaire in PanelLdt's header.
            var housing = new Geometry { NodeSubType = (int)GeometrySubTypes.geoCustomGeometry, Shape3D = 1, SizeX = 0.6, SizeY = 0.6, SizeZ = 0.05 };
            // No shape or size is set on the surface, and its C-heights are left at their
            // defaults; only the position is offset by -0.02 along Z.
            var surface = new PhotometricGeometry
            {
                NodeSubType = (int)NodeSubTypes.PhotometricDataTable,
                PartName = "LEO 1",
                PhotoData = new PhotometryData { PosZ = -0.02, FluxCorrectionFactor = 1 },
                CHeights = new GeometryHeightLEO()
            };
            // PanelLdt holds only ASCII characters, so ASCII encoding stores it without
            // replacements.
            surface.Files.Add(new File("panel.ldt", Encoding.ASCII.GetBytes(ldt)) { NodeSubType = (int)NodeSubTypes.LDC });
            var lamp = new LampGeometry();
            lamp.SetName(0, "LED 840");
            // 30 W and 3000 lm match the lamp set in PanelLdt's header.
            lamp.LampData.Power = 30;
            lamp.LampData.Flux = 3000;
            // A lamp is a node of its own, which a combination links.
            lamp.ID = dba.SaveLamp(lamp, true);
            lamp.LinkOnly = true;

            var article = new Article { InternalIdentifier = number, Manufacturer = "Contoso Lighting" };
            article.SetName(0, name);
            article.SetNumber(0, number);
            article.Geometries.Add(housing);
            // LeoCombi puts the surface in the top combination and the equipment and lamp in a
            // combination below it.
            article.GeometryCombis.Add(LeoCombi(surface, new Equipment(-1, 1, 30), lamp));
            // The article has a single combination at this point, so index 0 is the LEO's
            // combination, and the filters sit beside the LEO.
            article.GeometryCombis[0].Geometries.AddRange(filters);
            // The returned node id is what Send reads the article back by.
            return dba.SaveSimpleLuminaire(article, true);
        }

        /// <summary>
        /// This gives 0 when the outbox does not exist yet, so counting before the first send does
        /// not throw.
        /// </summary>
        private static int UldFiles(string outbox) => Directory.Exists(outbox) ? Directory.GetFiles(outbox, "*.uld").Length : 0;

        // ULDEngine writes its log into the folder, named after the program: the one written last.
        private static string LastLogLine(string logFolder, string prefix)
            => System.IO.File.ReadAllLines(Directory.GetFiles(logFolder, "*UldEngine.log").OrderBy(System.IO.File.GetLastWriteTimeUtc).Last())
                  .Last(l => l.StartsWith(prefix)).Substring(prefix.Length);

        private static void PrintUld(string label, IUldProduct product)
        {
            Console.WriteLine($"{label}: manufacturer {product.Manufacturer}, article id {product.ArticleId}");
            foreach (var dataItem in product.DataItems)
            {
                // With no texts, FirstOrDefault and ?. print the name and number as empty.
                Console.WriteLine($"  data item {dataItem.Texts.FirstOrDefault()?.Name} {dataItem.Texts.FirstOrDefault()?.ArticleNo} ({dataItem.Shape}) size: {Format(dataItem.Size)}");
                foreach (var leo in dataItem.LightEmittingObjs)
                {
                    var photometry = leo.PhotometricObject;
                    Console.WriteLine($"  LEO '{leo.Name}' id {leo.Id} size: {Format(leo.Size)}, position: {Format(leo.Position)}, lamps: {string.Join(", ", leo.LampDatas.Select(l => $"{l.NoLamps} x {l.Texts.FirstOrDefault()?.Name} {l.TotalFlux.ToString(CultureInfo.InvariantCulture)} lm {l.TotalLoad.ToString(CultureInfo.InvariantCulture)} W"))}");
                    Console.WriteLine($"  photometry {photometry.Symmetry}: {photometry.CAngles.Length} C-planes x {photometry.GAngles.Length} gamma angles, max {photometry.IntensityValues.Max().ToString(CultureInfo.InvariantCulture)} cd/klm");
                }
            }
            foreach (var filter in product.Filters)
            {
                // The ULD spectrum starts at 380 nm in 5 nm steps, so index 40 is 380 + 40 × 5 =
                // 580 nm. The LEO ids come from every filter relation that lists this filter's id.
                Console.WriteLine($"  filter {filter.Id} {filter.Names.Values.FirstOrDefault()}: spectrum {filter.SpectrumName}, {filter.Spectrum.Length} values (380 nm: {filter.Spectrum[0].ToString(CultureInfo.InvariantCulture)}, 580 nm: {filter.Spectrum[40].ToString(CultureInfo.InvariantCulture)}), on LEO {string.Join(", ", product.FilterRelations.Where(r => r.FilterIds.Contains(filter.Id)).Select(r => r.LeoId))}");
            }
        }
    }
}
