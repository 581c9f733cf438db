// The datasheet verb: an article's datasheet PDF (012 over 004), from a catalogue database (020).
using System;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dial.Data.OleDatabases;
using Microsoft.Extensions.Logging;
using PdfDocument.Model;
using PdfDocument.StructureArticle;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Structure;
using StructureEnums;
using File = Structure.File;

namespace Examples
{
    internal static partial class Program
    {
        // Creates a catalogue database from the template with one article: name and number, an IP
        // design category, an application and a field group, its diameter and height as search
        // attributes (LS_AttributeValues), a picture, a housing with a light-emitting object whose
        // photometry is an LDT file, and one lamp with its equipment. Reads it back and writes its
        // datasheet with both group lines.
        private static int Datasheet(string catalogue, string pdf)
        {
            // CreateCatalogue hands back an open DBA. The using block disposes it after the
            // explicit CloseDBConnection at the end.
            using (DBA dba = CreateCatalogue(catalogue))
            {
                var ip = new DesignCategory((int)NodeSubTypes.DCIP);
                // The node takes its ID from the database first. Only then is its name set and
                // saved and the category marked LinkOnly. The groups and the lamp below follow the
                // same order.
                ip.ID = dba.CreateNewNode((int)NodeTypes.DesignCategory, (int)NodeSubTypes.DCIP, string.Empty);
                ip.SetName(0, "65");
                dba.SaveLangDepInfoList(ip, false);
                ip.LinkOnly = true;

                var article = new Article { InternalIdentifier = "DL-200-830", Manufacturer = "Contoso Lighting" };
                article.SetName(0, "Downlight 200");
                article.SetNumber(0, "DL-200-830");
                article.DesignCategories.Add(ip);
                article.Groups.Add(DatasheetGroup(dba, NodeSubTypes.Designapplication, "Office lighting"));
                article.Groups.Add(DatasheetGroup(dba, NodeSubTypes.Fields, "Downlights"));
                // The bytes come from DatasheetPicture and are tagged with the Picture tree file
                // type.
                article.Files.Add(new File("downlight.png", DatasheetPicture()) { NodeSubType = (int)StructureEnums.Node.TreeFileType.Picture });

                var lamp = new LampGeometry();
                lamp.SetName(0, "LED 830");
                lamp.LampData.Power = 20;
                lamp.LampData.Flux = 2000;
                lamp.LampData.ColorTemperature = "3000K";
                // The lamp is saved on its own before the article and then set LinkOnly, like the
                // design category and the groups. This happens before the combination below refers
                // to it.
                dba.SaveLamp(lamp, true);
                lamp.LinkOnly = true;

                // PhotometryData sets only FluxCorrectionFactor, and CHeights keeps its defaults.
                // The intensities exist only in the LDT file attached next.
                var leo = new PhotometricGeometry
                {
                    NodeSubType = (int)NodeSubTypes.PhotometricDataTable,
                    PhotoData = new PhotometryData { FluxCorrectionFactor = 1 },
                    CHeights = new GeometryHeightLEO()
                };
                leo.Files.Add(new File("downlight.ldt", DatasheetLdt()) { NodeSubType = (int)NodeSubTypes.PhotometryFile });

                // The housing is 0.2 x 0.2 x 0.09 m, the same diameter and height that
                // DatasheetAttribute stores below.
                article.Geometries.Add(new Geometry { NodeSubType = (int)NodeSubTypes.Default, SizeX = 0.2, SizeY = 0.2, SizeZ = 0.09 });
                // One lamp with a total load of 20 W matches the 20 W power given to the lamp
                // above and the 20 written into the LDT file.
                article.GeometryCombis.Add(LeoCombi(leo, new Equipment { NoLamps = 1, TotalLoad = 20 }, lamp));
                // The attribute rows and the read-back both need the returned node ID, so both
                // come after this save.
                int id = dba.SaveSimpleLuminaire(article, true);

                // The search attributes the datasheet reads its dimensions from, in m.
                DatasheetAttribute(dba, id, 1, "9e40b171b6f840afa4bb35c3de401aa3", 0.2);
                // Attribute 1 holds the diameter 0.2 and attribute 2 the height 0.09. Each call
                // inserts a new attribute definition and its value for this article.
                DatasheetAttribute(dba, id, 2, "3e76e2c678d54090ad506d147a37df5e", 0.09);

                // The PDF is built from the article as read back from the database, not from the
                // object built above.
                Article read = dba.GetLuminaireUsingFileCache(id, 0);
                var manufacturer = new PdfManufacturerInfo
                {
                    ManufacturerName = "Contoso Lighting",
                    ManufacturerAddress = "1 Light Street, Lightville",
                    ManufacturerMail = "info@contoso.example",
                    ManufacturerUrl = "www.contoso.example",
                    ManufacturerPhone = "+1 555 0100"
                };
                // CreatePdf is given the ConsoleErrorLogger, so failures inside it go to standard
                // error. Success is judged by the output file afterwards.
                new PdfCreator(dba, manufacturer, new ConsoleErrorLogger()).CreatePdf(read, 0, pdf, true, true);
                dba.CloseDBConnection();
            }

            // The exit code is 0 only when the PDF exists and holds at least one byte. A missing
            // or empty file gives 2.
            long length = System.IO.File.Exists(pdf) ? new FileInfo(pdf).Length : 0;
            Console.WriteLine($"datasheet {pdf}: {length} bytes");
            return length > 0 ? 0 : 2;
        }

        /// <summary>
        /// Each call saves a new group whose only content is a group name with LangID 0. The group
        /// is returned LinkOnly for the article's group list.
        /// </summary>
        private static Group DatasheetGroup(DBA dba, NodeSubTypes subType, string name)
        {
            var group = new Group { NodeSubType = (int)subType };
            group.ContentList.Add(new NumberedObject
            {
                Content = new LanguageDependentInformation { InformationTypeID = (int)InfoTypes.INFOTYPE_GROUPNAME, DialDefined = 1, LangID = 0, Content = name }
            });
            group.ID = dba.SaveGroup(group, true);
            group.LinkOnly = true;
            return group;
        }

        /// <summary>
        /// The bracketed placeholders in each SQL text are matched by name to the parameters of its
        /// collection. The LS_Attribute row is written first. The LS_AttributeValues row then ties
        /// that AttributeID to the article's node ID with one double value.
        /// </summary>
        private static void DatasheetAttribute(DBA dba, int articleNodeId, int attributeId, string replicationId, double value)
        {
            dba.ExecuteDBNonQuery("INSERT INTO LS_Attribute (AttributeID, ReplicationId) VALUES ([AttributeID:], [ReplicationId:])",
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("[AttributeID:]", OleDbType.Integer, attributeId),
                    new("[ReplicationId:]", OleDbType.VarChar, replicationId)
                });
            dba.ExecuteDBNonQuery("INSERT INTO LS_AttributeValues (ArticleNodeId, AttributeID, SingleValue) VALUES ([ArticleNodeId:], [AttributeID:], [SingleValue:])",
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new("[ArticleNodeId:]", OleDbType.Integer, articleNodeId),
                    new("[AttributeID:]", OleDbType.Integer, attributeId),
                    new("[SingleValue:]", OleDbType.Double, value)
                });
        }

        private static byte[] DatasheetPicture()
        {
            // A 40 x 30 pixel image of a single colour, encoded as PNG in memory, gives the
            // article its picture.
            using (var image = new Image<Rgba32>(40, 30, new Rgba32(230, 200, 120)))
            using (var stream = new MemoryStream())
            {
                image.SaveAsPng(stream);
                return stream.ToArray();
            }
        }

        // An EULUMDAT file of a rotationally symmetric downlight: one C plane, gamma 0-180 in 15°,
        // one lamp set of 2000 lm.
        private static byte[] DatasheetLdt()
        {
            // Thirteen angles: 0, 15, 30, ..., 180.
            var gammas = Enumerable.Range(0, 13).Select(i => i * 15.0).ToArray();
            // Intensity is 250 x cos(gamma), rounded to one decimal, below 90 and 0 from 90 on.
            // For example, 0 gives 250, 45 gives 176.8, 60 gives 125 and 90 gives 0.
            var intensities = gammas.Select(g => g < 90 ? Math.Round(250 * Math.Cos(g * Math.PI / 180), 1) : 0).ToArray();
            // The header lines come first, with gammas.Length (13) as the angle count. The values
            // 2000, "3000K" and 20 repeat the lamp of Datasheet. Ten 0.5 values follow, then one
            // 0.0, the 13 gammas and the 13 intensities, in that order.
            var lines = new object[]
            {
                "Contoso Lighting", 1, 1, 1, 0, gammas.Length, 15, "R-200", "Downlight 200", "DL-200-830", "downlight.ldt", "2024-01-01",
                200, 0, 90, 180, 0, 0, 0, 0, 0, 100, 100, 1, 0,
                1, 1, "LED", 2000, "3000K", "80", 20
            }.Concat(Enumerable.Repeat((object)0.5, 10)).Concat(new object[] { 0.0 }).Concat(gammas.Cast<object>()).Concat(intensities.Cast<object>());
            // Each value gets its own CRLF-terminated line. The invariant culture keeps the
            // decimal point, so 176.8 never becomes 176,8 under a comma locale.
            return Encoding.ASCII.GetBytes(string.Join("\r\n", lines.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))) + "\r\n");
        }

        // The datasheet logs what fails instead of throwing: errors go to standard error.
        private class ConsoleErrorLogger : ILogger
        {
            /// <summary>
            /// Scopes are not supported: null is returned and nothing is tracked.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;

            /// <summary>
            /// Only Error and higher levels pass; Log drops everything below.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Error;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (IsEnabled(logLevel))
                {
                    // The formatted message is followed by the exception's message when there is
                    // an exception.
                    Console.Error.WriteLine(formatter(state, exception) + (exception != null ? ": " + exception.Message : string.Empty));
                }
            }
        }
    }
}
