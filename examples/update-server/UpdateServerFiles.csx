// Writes the update server's files for the catalogue updater (006) into a folder, through the
// updater's own types, to be served on 127.0.0.1 (see the README):
//   csharp -r:Dial.Catalogues.Update.dll UpdateServerFiles.csx -- DIR BASEURL CATALOGUE_EXE [TIMESTAMP=ZIP ...]
// CatalogueUpdateInformation.bin names the catalogue executable's own version (so the catalogue
// counts as up to date); CatalogueDatabaseUpdateIndex.bin lists each database update archive
// ZIP (a file in DIR) with the DBTimestamp it brings.
using System.IO;
using Dial.Catalogues.Update;

var arguments = Environment.GetCommandLineArgs().SkipWhile(argument => argument != "--").Skip(1).ToArray();
var folder = arguments[0];
var baseUrl = arguments[1].TrimEnd('/') + "/";
Directory.CreateDirectory(folder);

new CatalogueUpdateReleaseInformation
{
    Version = new CatalogueExecutableInformation(arguments[2], string.Empty).Version.ToString(),
    DownloadUrl = baseUrl + "CatalogueSetup.exe",
}.Save(Path.Combine(folder, "CatalogueUpdateInformation.bin"));

CatalogueDatabaseUpdateFileInformation.SaveIndex(
    arguments.Skip(3).Select(update => update.Split('=')).Select(update => new CatalogueDatabaseUpdateFileInformation
    {
        Timestamp = long.Parse(update[0]),
        DownloadUrl = baseUrl + update[1],
    }),
    Path.Combine(folder, "CatalogueDatabaseUpdateIndex.bin"));

Console.WriteLine("Written: " + string.Join(", ", Directory.GetFiles(folder, "*.bin").Select(Path.GetFileName)));
