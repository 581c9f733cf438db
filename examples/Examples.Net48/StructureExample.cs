// The structure verb: the catalogue database layer (020 with 010 and 021).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Structure;
using StructureEnums;
using File = Structure.File;

namespace Examples
{
    internal static partial class Program
    {
        // Creates a catalogue database from the template, opens it with DBA, writes an article with
        // a lamp (with a new spectrum, which DBA reports as a debug event), a light-emitting object, a housing geometry and a file, reads it back through the
        // repositories (with its region and an accessory combination), sets the update timestamp,
        // lists the luminaire table, reads the article through the article cache with each strategy
        // and asks for a node that is not there.
        private static int Structure(string path)
        {
            // The using block disposes the DBA after the explicit CloseDBConnection at the end.
            using (DBA dba = CreateCatalogue(path))
            {
                var lamp = new LampGeometry();
                lamp.SetName(0, "LED 840");
                lamp.LampData.Power = 12.5;
                lamp.LampData.Flux = 1500;
                lamp.LampData.IsAbsolutePhotometry = true;
                // The spectrum ID is the next free one of the Spectrum table, so the lamp brings a
                // spectrum the database does not have yet.
                lamp.SpectrumRef = new Spectrum(dba.GetNextFreeID("Spectrum"), "LED 840", "380 0\n450 1\n550 0.8\n780 0", (int)SpectrumTypes.SPD);
                // The handler is attached before any save, so no debug event raised by the saves
                // below is missed.
                dba.OperationDebug += (sender, e) => Console.WriteLine($"debug event of {e.MethodeName}: {e.Message}");
                var leo = new PhotometricGeometry
                {
                    NodeSubType = (int)NodeSubTypes.PhotometricDataTable,
                    PhotoData = new PhotometryData { PosZ = -0.02, FluxCorrectionFactor = 1 },
                    CHeights = new GeometryHeightLEO { HeightC0 = 0.01, HeightC90 = 0.01, HeightC180 = 0.01, HeightC270 = 0.01 }
                };
                var housing = new Geometry { NodeSubType = (int)NodeSubTypes.LuminaireCase, SizeX = 0.6, SizeY = 0.6, SizeZ = 0.08 };
                var article = new Article { InternalIdentifier = "DL-100", Manufacturer = "Contoso Lighting" };
                article.SetName(0, "Downlight");
                article.SetNumber(0, "DL-100");
                // All three geometries go into one Geometries list. After the read-back they are
                // told apart by type (GetLamps, OfType<PhotometricGeometry>) and by the
                // LuminaireCase sub type.
                article.Geometries.AddRange(new Geometry[] { lamp, leo, housing });
                article.Files.Add(new File("leaflet.txt", Encoding.ASCII.GetBytes("Downlight DL-100, 1500 lm")));
                var switzerland = new Country { CountryCode = "CH" };
                // The country is saved before the region that lists it, and the region before the
                // article that refers to it.
                dba.SaveCountry(switzerland);
                var region = new Region { Countries = { switzerland } };
                // The region's name is a language-dependent entry of the RegionName info type, and
                // the read-back prints it with GetName(0).
                region.LangDepInfos.Add(new LanguageDependentInformation { DialDefined = 1, InformationTypeID = (int)InformationType.RegionName, Content = "DACH" });
                dba.SaveRegion(region);
                article.Regions.Add(region);
                int id = dba.SaveSimpleLuminaire(article, true);
                Console.WriteLine($"saved article node {id}");

                Article read = dba.GetLuminaireUsingFileCache(id, 0);
                Console.WriteLine($"article: {read.GetName(0)} {read.GetNumber(0)} by {read.Manufacturer}");
                foreach (LampGeometry readLamp in read.GetLamps())
                {
                    Console.WriteLine($"lamp: {readLamp.GetName(0)}, {readLamp.LampData.Power} W, {readLamp.LampData.Flux} lm, spectrum {readLamp.SpectrumRef.Label}");
                }
                foreach (PhotometricGeometry readLeo in read.Geometries.OfType<PhotometricGeometry>())
                {
                    Console.WriteLine($"light-emitting object: z {readLeo.PhotoData.PosZ} m, height C0 {readLeo.CHeights.HeightC0} m");
                }
                foreach (Geometry readHousing in read.Geometries.Where(g => g.NodeSubType == (int)NodeSubTypes.LuminaireCase))
                {
                    Console.WriteLine($"housing: {readHousing.SizeX} x {readHousing.SizeY} x {readHousing.SizeZ} m");
                }
                foreach (File readFile in read.Files)
                {
                    // The bytes are decoded as ASCII, the same encoding they were written with.
                    Console.WriteLine($"file: {readFile.FileName}: {Encoding.ASCII.GetString(readFile.BinaryContent)}");
                }

                foreach (Region readRegion in read.Regions)
                {
                    Console.WriteLine($"region: {readRegion.GetName(0)} ({string.Join(", ", readRegion.Countries.Select(c => c.CountryCode))})");
                }
                var lens = new Accessory();
                lens.LangDepInfos.Add(new LanguageDependentInformation { DialDefined = 1, InformationTypeID = (int)LanguageDependentInfoTypes.Name, Content = "Lens" });
                // The lens is saved first to get its ID. That ID alone forms a one-member
                // combination, and the next line links the combination to the article.
                int combination = dba.SaveAccessoryCombination(new List<int> { dba.SaveAccessoryLuminaire(lens, false) }, false, false);
                dba.SaveAccessoryCombiModification(id, combination, false);
                // Each accessory name is taken from LangDepInfos[0], which is the single entry
                // added to the lens.
                Console.WriteLine($"accessory combinations of the article: {string.Join(", ", dba.GetAccessoryCombinationsFromSelectedLuminaire(id, false))} ({string.Join(", ", dba.GetAccessoriesFromCombination(combination, false).Select(a => dba.GetAccessory(a, false).LangDepInfos[0].Content))})");
                // The status value is written and read straight back under the same property name.
                dba.SetDataBaseStatus("DBTimestamp", "20240501", false);
                Console.WriteLine($"DBTimestamp: {dba.GetDatabaseStatus("DBTimestamp", false)}");

                // The DataTable is disposed after its rows are listed by the column names used
                // below.
                using (DataTable luminaires = dba.GetLuminaireTable())
                {
                    foreach (DataRow row in luminaires.Rows)
                    {
                        Console.WriteLine($"luminaire table: {row["ArticleNodeID"]} {row["InternalIdentifier"]} {row["Content"]} {row["ArticleNumber"]}");
                    }
                }

                dba.UseCatalogueCache = true;
                // Every CacheStrategy value is tried in turn. Clearing the cache first makes each
                // strategy start empty. The counters are sampled before the two reads, so only
                // those reads' hits and misses are printed, and "same object" shows whether both
                // reads returned one instance.
                foreach (DBA.CacheStrategy strategy in Enum.GetValues(typeof(DBA.CacheStrategy)))
                {
                    dba.ClearCache();
                    dba.ArticleCacheStrategy = strategy;
                    long hits = dba.ArticleCacheHits, misses = dba.ArticleCacheMisses;
                    bool same = ReferenceEquals(dba.GetSimpleLuminaire(id, 0), dba.GetSimpleLuminaire(id, 0));
                    Console.WriteLine($"article cache {strategy}: {dba.ArticleCacheHits - hits} hit, {dba.ArticleCacheMisses - misses} miss, same object {same}");
                }

                // A node 1000 IDs past the saved article is requested. The return code is 0 only
                // when the result is NodeNotFound, and 2 otherwise.
                DBA.NodeResult missing = dba.AssertNodeInDB(id + 1000, (int)NodeTypes.Articles, (int)NodeSubTypes.Default);
                Console.WriteLine($"node {id + 1000}: {missing}");
                dba.CloseDBConnection();
                return missing == DBA.NodeResult.NodeNotFound ? 0 : 2;
            }
        }
    }
}
