/*
 * Exports an article's data through user dialogs: photometry files in LDT or IES format, IES TM-33
 * XML files built from the same IES file models, and a datasheet PDF. Each public export method
 * opens a dialog and, where it applies, stores the chosen folder in the user settings. It then
 * either writes an embedded demo resource or reads the luminaire from its catalogue through
 * ReadLuminaire and converts it. Photometry and XML exports share GetPhotometryFileModels, which
 * reads and parses inside a single-core scope; the datasheet path does the same around PdfCreator.
 * Every public method catches and logs its exceptions, and only a finished photometry export is
 * counted in the tracker.
 */
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PhotometryExport.Import.Abstractions;
using Dial.PhotometryExport.Import.Structure;
using Dial.PhotometryExport.Model;
using Dial.PhotometryExport.Model.Enumerations;
using Dial.PhotometryExport.PhotometrySuiteWrapping;
using static Dial.PhotometrySuite.Import.Module;
using Dial.PlugInComponents.Model;
using Dial.PlugInComponents.Translations;
using Dial.PlugIns.Models;
using Dial.PlugIns.Standard.Offline.Abstractions;
using Dial.PlugIns.Standard.Offline.Abstractions.Tracking;
using Dial.PlugIns.Standard.Offline.Resources;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using PdfDocument.Model;
using PdfDocument.StructureArticle;

namespace Dial.PlugIns.Standard.Offline.Export
{
    /// <summary>
    /// Writes an article's photometries (LDT or IES), its IES XML files and its datasheet PDF into
    /// the folder or file the user picks. The photometry and IES XML folders are remembered in the
    /// settings for the session. Demo mode writes the embedded demo files instead.
    /// </summary>
    public class Exporter
    {
        /// <summary>
        /// Source of the catalogues and of the language id used both to read luminaires and to
        /// write the PDF.
        /// </summary>
        private readonly IDatabaseAccess _databaseAccess;
        /// <summary>
        /// Supplies the manufacturer lines printed in the datasheet.
        /// </summary>
        private readonly LocalizedConfiguration _config;
        private readonly IDatahubTelemetryProvider _telemetryProvider;
        /// <summary>
        /// When true, every export writes a fixed embedded resource and the catalogue is never
        /// read.
        /// </summary>
        private readonly bool _demoMode;
        private readonly ILogger _logger;

        /// <summary>
        /// The logger comes from the telemetry provider, which also supplies the activity source
        /// and the usage tracker used below.
        /// </summary>
        public Exporter(IDatabaseAccess databaseAccess, LocalizedConfiguration config, IDatahubTelemetryProvider telemetryProvider, bool demoMode)
        {
            _databaseAccess = databaseAccess;
            _config = config;
            _telemetryProvider = telemetryProvider;
            _demoMode = demoMode;
            _logger = telemetryProvider.CreateLogger<Exporter>();
        }

        /// <summary>
        /// The user picks folder and format (LDT or IES) in one dialog; every photometry of the
        /// article is written there. Exports are counted per article and format.
        /// </summary>
        public void ExportPhotometry(Article article)
        {
            // Any failure from the dialog, the settings or a writer ends in the catch below and is
            // only logged; unlike ExportDatasheet, the user sees no message.
            try
            {
                _logger.MethodCalled();
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(ExportPhotometry), ActivityKind.Internal);

                var dialog = new SaveFileDialog
                {
                    Title = Translations.SelectTargetFormatAndFormat,
                    Filter = $"{Translations.Ldt} (*.ldt)|*.ldt|{Translations.Ies} (*.ies)|*.ies",
                    InitialDirectory = Properties.Settings.Default.ExportPathPhotometries,
                    FileName = GetArticleKey(article),
                };
                // ShowDialog returns a nullable bool; both false and null end the export without
                // storing the folder or counting.
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                var folder = Path.GetDirectoryName(dialog.FileName)!;
                // FilterIndex is one-based and follows the order of the filter string, so 2 is the
                // IES entry; any other index, including 1, gives LDT.
                var fileType = dialog.FilterIndex == 2 ? FileType.Ies : FileType.Ldt;
                // The folder is stored before anything is written, so it stays remembered even if
                // writing then fails.
                Properties.Settings.Default.ExportPathPhotometries = folder;
                Properties.Settings.Default.Save();

                using (new WaitCursor())
                {
                    // Demo mode writes one file at exactly the path the user typed; the normal
                    // path uses only that path's folder and writes every photometry of the article
                    // there under the models' own file paths.
                    if (_demoMode)
                    {
                        File.WriteAllBytes(dialog.FileName, fileType == FileType.Ies ? Resource.DemoIes : Resource.DemoLdt);
                    }
                    else
                    {
                        // The models are all built before the first write because
                        // GetPhotometryFileModels returns a list; a failing write stops the loop,
                        // and files written before it stay on disk.
                        foreach (var fileModel in GetPhotometryFileModels(article, fileType, folder))
                        {
                            new PhotometryFileWriter().Write(fileModel);
                        }
                    }
                }

                // Reached only when nothing threw, so a cancelled or failed export is never
                // counted; demo exports are counted too.
                CountPhotometryExport(article, fileType);
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        /// <summary>
        /// One IES XML file (IES TM-33) per photometry of the article, in the folder the user picks.
        /// </summary>
        public void ExportIesXml(Article article)
        {
            try
            {
                _logger.MethodCalled();
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(ExportIesXml), ActivityKind.Internal);

                // A folder dialog, because every photometry gets its own file and no single name
                // is asked for.
                var dialog = new OpenFolderDialog
                {
                    Title = Translations.IesXml,
                    InitialDirectory = Properties.Settings.Default.ExportPathIesXmls,
                };
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                // Stored apart from the photometry folder, so the two exports remember different
                // folders.
                Properties.Settings.Default.ExportPathIesXmls = dialog.FolderName;
                Properties.Settings.Default.Save();

                using (new WaitCursor())
                {
                    if (_demoMode)
                    {
                        // The return still passes through the using and the finally, so the wait
                        // cursor goes away and the end is logged; IES XML exports are never
                        // counted.
                        File.WriteAllBytes(Path.Combine(dialog.FolderName, GetArticleKey(article) + ".xml"), Resource.DemoArticle);
                        return;
                    }

                    // IES is requested so that each model's PhotometryData can be parsed in
                    // CreateIesXml; Path.ChangeExtension swaps whatever extension FilePath has, so
                    // X.ies would be saved as X.xml.
                    foreach (var fileModel in GetPhotometryFileModels(article, FileType.Ies, dialog.FolderName))
                    {
                        CreateIesXml(fileModel).Save(Path.ChangeExtension(fileModel.FilePath, ".xml"));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.UnhandledException(ex);
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        /// <summary>
        /// The datasheet PDF of the article, with the manufacturer's lines and logo, into the file
        /// the user picks.
        /// </summary>
        public void ExportDatasheet(Article article)
        {
            try
            {
                _logger.MethodCalled();
                using var activity = _telemetryProvider.InstrumentationSource.ActivitySource.StartActivity(nameof(ExportDatasheet), ActivityKind.Internal);

                // No initial folder is set and the chosen one is not stored, unlike the other two
                // exports.
                var dialog = new SaveFileDialog
                {
                    Title = Translations.CreatePdfDocument,
                    Filter = $"{Translations.PdfExport} (*.pdf)|*.pdf",
                    FileName = GetArticleKey(article) + ".pdf",
                };
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                // Checked before any PDF work so the user can close the viewer and try again; an
                // access error other than IOException is not caught in IsFileOpen and lands in the
                // catch below.
                if (IsFileOpen(dialog.FileName))
                {
                    MessageBox.Show(Translations.PdfIsAlreadyOpen, Translations.DataSheet);
                    return;
                }

                using (new WaitCursor())
                {
                    if (_demoMode)
                    {
                        File.WriteAllBytes(dialog.FileName, Resource.DemoDatasheet);
                        return;
                    }

                    // Both the luminaire read and the PDF creation run in the single-core scope,
                    // which is disposed before the result check below.
                    using (new Structure.ProcessManagement.SingleCoreMode())
                    {
                        var (dba, luminaire) = ReadLuminaire(article);
                        new PdfCreator(dba, GetManufacturerInfo(), _telemetryProvider.CreateLogger<PdfCreator>())
                            .CreatePdf(luminaire, _databaseAccess.LanguageId, dialog.FileName);
                    }
                }

                // PdfCreator logs its failures and leaves no or an empty file.
                if (!File.Exists(dialog.FileName) || new FileInfo(dialog.FileName).Length == 0)
                {
                    // Demo mode never reaches this check, since it returned inside the wait-cursor
                    // block.
                    MessageBox.Show(Translations.CantExportDatasheet, Translations.DataSheet);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other exports, a failure here is also shown to the user, with the
                // same message as an empty result.
                _logger.UnhandledException(ex);
                MessageBox.Show(Translations.CantExportDatasheet, Translations.DataSheet);
            }
            finally
            {
                _logger.MethodFinished();
            }
        }

        /// <summary>
        /// The article's catalogue and its luminaire as read from it, in the app's language.
        /// </summary>
        private (Structure.DBA Dba, Structure.Article Luminaire) ReadLuminaire(Article article)
        {
            // A missing catalogue throws instead of returning null, so callers only meet it in
            // their catch blocks, which log it.
            var dba = _databaseAccess.GetDba(article.Database.InternalName)
                      ?? throw new InvalidOperationException($"No catalogue for article {GetArticleKey(article)}");
            // The catalogue is returned with the luminaire because the datasheet path hands it to
            // PdfCreator.
            return (dba, dba.GetLuminaireUsingFileCache(article.NodeId, _databaseAccess.LanguageId));
        }

        /// <summary>
        /// Reads the article's luminaire from its catalogue and turns it into photometry file
        /// models, their file paths in the folder.
        /// </summary>
        private IEnumerable<PhotometryFileModel> GetPhotometryFileModels(Article article, FileType fileType, string folder)
        {
            using (new Structure.ProcessManagement.SingleCoreMode())
            {
                var (_, luminaire) = ReadLuminaire(article);
                // Only the format, the folder and the language vary between calls; the other
                // arguments are the same for every export.
                var exportSettings = new ExportSettings(fileType, string.Empty, new DirectoryInfo(folder), _databaseAccess.LanguageId, false, true, 0);
                // ToList makes the whole parse finish before the single-core scope is disposed at
                // the end of the using block.
                return new StructureImporter().Parse(luminaire, exportSettings).ToList();
            }
        }

        /// <summary>
        /// An IES TM-33 document: header, luminaire size, one emitter per equipment, and the
        /// intensity distribution of the photometry.
        /// </summary>
        private static XDocument CreateIesXml(PhotometryFileModel fileModel)
        {
            using var stream = new MemoryStream(fileModel.PhotometryData);
            // Only the light distribution of the parse result is used, and every emitter below
            // gets this same distribution.
            var distribution = CreatePhotometryParser().Parse(stream, false, 0.05).ChangeLightDistribution;

            // One Emitter per equipment model, with numbers formatted invariantly. IntData runs
            // over C angles in the outer loop and G angles in the inner one, reading
            // Intensities[C][G]: 2 C angles and 3 G angles give six elements ordered (C0,G0),
            // (C0,G1), (C0,G2), (C1,G0) and so on.
            var emitters = fileModel.EquipmentModels.Select(equipment => new XElement("Emitter",
                new XElement("Quantity", equipment.NumberOfLightSources),
                new XElement("Description", equipment.LampName),
                new XElement("RatedLumens", Format(equipment.LampFlux)),
                new XElement("InputWattage", Format(equipment.TotalSystemPower)),
                new XElement("ColorTemperature", equipment.ColorTemperature),
                new XElement("ColorRenderingIndex", equipment.ColorRenderingIndex),
                new XElement("IntensityDistribution",
                    new XElement("PhotometryType", "CIE-C"),
                    new XElement("Metric", "Luminous"),
                    // The table is in cd/klm of the distribution's flux.
                    new XElement("Multiplier", Format(distribution.Flux / 1000)),
                    new XElement("NumberHorz", distribution.CAngles.Length),
                    new XElement("NumberVert", distribution.GAngles.Length),
                    distribution.CAngles.SelectMany((c, i) => distribution.GAngles.Select((g, j) =>
                        new XElement("IntData", new XAttribute("horz", Format(c)), new XAttribute("vert", Format(g)), Format(distribution.Intensities[i][j])))))));

            // Header fields come from the file model's article data; NumEmitter counts the
            // equipment models, so it always matches the number of Emitter elements that follow.
            return new XDocument(new XElement("IESTM33-22",
                new XElement("Version", "1.1"),
                new XElement("Header",
                    new XElement("Manufacturer", fileModel.Manufacturer),
                    new XElement("CatalogNumber", fileModel.ArticleNumber),
                    new XElement("Description", fileModel.ArticleName)),
                new XElement("Luminaire",
                    new XElement("Dimensions",
                        new XElement("Length", Format(fileModel.CaseLength)),
                        new XElement("Width", Format(fileModel.CaseWidth)),
                        new XElement("Height", Format(fileModel.CaseHeight))),
                    new XElement("Shape", fileModel.CaseShape),
                    new XElement("NumEmitter", fileModel.EquipmentModels.Count)),
                emitters));
        }

        /// <summary>
        /// Invariant culture always writes a decimal point, so 1234.5 stays 1234.5 and never
        /// becomes 1234,5 under a culture with a decimal comma.
        /// </summary>
        private static string Format(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private PdfManufacturerInfo GetManufacturerInfo()
        {
            // The embedded logo is re-encoded as PNG and handed to the PDF as a Base64 string.
            using var logo = new MemoryStream();
            Resource.PDFLogo.Save(logo, ImageFormat.Png);

            return new PdfManufacturerInfo
            {
                ManufacturerName = _config.ManufacturerNamePdf,
                ManufacturerAddress = _config.ManufacturerAddress,
                ManufacturerMail = _config.ManufacturerMail,
                ManufacturerPhone = _config.ManufacturerPhone,
                ManufacturerUrl = _config.WebsiteLink,
                PdfLogo = Convert.ToBase64String(logo.ToArray()),
            };
        }

        /// <summary>
        /// A file another program holds open (e.g. the PDF viewer) cannot be overwritten.
        /// </summary>
        private static bool IsFileOpen(string path)
        {
            // A path that does not exist is not open; the save dialog also lets the user name a
            // new file.
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                // An exclusive read-write open fails with an IOException while another handle is
                // open on the file, and the stream is closed again at once; other exceptions, such
                // as denied access, propagate.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        private void CountPhotometryExport(Article article, FileType fileType)
        {
            // Only this tracker type has the counter; with any other tracker the export goes
            // uncounted.
            if (_telemetryProvider.Tracker is not SilverOfflineTrackingModelV1 tracker)
            {
                return;
            }

            // Counted per article ("name_number") and per format.
            tracker.ExportPhotometryCounter ??= [];
            if (!tracker.ExportPhotometryCounter.TryGetValue(GetArticleKey(article), out var counter))
            {
                counter = [];
                tracker.ExportPhotometryCounter[GetArticleKey(article)] = counter;
            }

            // TryAdd starts a format at 1, otherwise it is incremented: two LDT exports and one
            // IES export of Lamp_42 give {"Lamp_42": {"Ldt": 2, "Ies": 1}}.
            if (!counter.TryAdd(fileType.ToString(), 1))
            {
                counter[fileType.ToString()]++;
            }

            tracker.TryTrack();
        }

        private static string GetArticleKey(Article article)
        {
            // Default export file name, demo XML name and tracker key; name Lamp and number 42
            // give Lamp_42.
            return article.Name + '_' + article.Number;
        }
    }
}
