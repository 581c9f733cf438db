/*
 * Loads the plug-in's JSON configuration into a RawConfiguration and turns it into a
 * LocalizedConfiguration for one language id. Both ReadConfiguration overloads deserialize with
 * Newtonsoft.Json, one from a file path through the injected IFileSystem and one from raw bytes.
 * Each stores the result in the RawConfiguration property and rejects it when SupportedLanguages
 * is missing or empty. LocalizeConfiguration copies the language-independent settings and resolves
 * each per-language dictionary through TryGetLocalizedValue, which tries the requested id, then
 * key 2057, then key 0; mandatory fields throw when all three miss, and optional fields become an
 * empty string.
 */
using Dial.PlugIns.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Dial.PlugIns.Models.Exceptions;
using Newtonsoft.Json;

namespace Dial.PlugIns.Backend.Configuration
{
    public class ConfigurationReader
    {
        /// <summary>
        /// File system abstraction, used only by the path overload of ReadConfiguration.
        /// </summary>
        private IFileSystem _fileSystem;
        /// <summary>
        /// Holds the latest read result. It starts as an empty instance, and each ReadConfiguration
        /// call overwrites it, even when that call then throws during validation.
        /// </summary>
        public RawConfiguration RawConfiguration { get; set; }

        public ConfigurationReader(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            RawConfiguration = new();
        }

        /// <summary>
        /// Uses the real disk through the System.IO.Abstractions FileSystem; the other constructor
        /// accepts any IFileSystem implementation.
        /// </summary>
        public ConfigurationReader() : this(new FileSystem())
        {
        }

        public RawConfiguration ReadConfiguration(string filePath)
        {
            // Null, empty and whitespace-only paths all raise ArgumentNullException before the
            // file system is touched.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath), "filePath must not be null, empty or only white space");
            }
            if (!_fileSystem.File.Exists(filePath))
            {
                throw new FileNotFoundException("Could not find configuration file under file path " + filePath);
            }
            var fileContent = _fileSystem.File.ReadAllText(filePath);
            // A JSON body of null, or empty text, deserializes to null. A fresh instance is
            // substituted so that the SupportedLanguages check below runs on an object instead of
            // failing on a null reference.
            RawConfiguration = JsonConvert.DeserializeObject<RawConfiguration>(fileContent) ?? new();
            if (RawConfiguration.SupportedLanguages is null || !RawConfiguration.SupportedLanguages.Any())
                throw new ConfigurationFieldMissingException(nameof(RawConfiguration.SupportedLanguages));
            return RawConfiguration;
        }

        public RawConfiguration ReadConfiguration(byte[] fileContent)
        {
            if (fileContent is null)
            {
                throw new ArgumentNullException(nameof(fileContent), "fileContent was null");
            }
            // An empty array is rejected up front instead of being handed to the serializer.
            if (!fileContent.Any())
            {
                throw new ArgumentException("Filecontent must not be empty!");
            }
            // StreamReader detects a byte order mark and otherwise decodes UTF-8, and
            // JsonTextReader deserializes from it as a stream. The using declarations dispose all
            // three readers when the method returns.
            var serializer = new JsonSerializer();
            using var ms = new MemoryStream(fileContent);
            using var sr = new StreamReader(ms);
            using var jtr = new JsonTextReader(sr);
            RawConfiguration = serializer.Deserialize<RawConfiguration>(jtr) ?? new();
            if (RawConfiguration.SupportedLanguages is null || !RawConfiguration.SupportedLanguages.Any())
                throw new ConfigurationFieldMissingException(nameof(RawConfiguration.SupportedLanguages));
            return RawConfiguration;
        }

        /// <summary>
        /// Works only from the rawConfig argument, not the RawConfiguration property. A mandatory
        /// field missing in all fallbacks throws LanguageMissingException before the
        /// SupportedLanguages check is reached.
        /// </summary>
        public LocalizedConfiguration LocalizeConfiguration(RawConfiguration rawConfig, int lcid)
        {
            var localizedConfig = new LocalizedConfiguration();
            localizedConfig.ManufacturerOpkName = rawConfig.ManufacturerOpkName;
            localizedConfig.DcfGuid = rawConfig.DcfGuid;
            localizedConfig.SetupGuid = rawConfig.SetupGuid;
            localizedConfig.IsUsingUniXmlExport = rawConfig.IsUsingUniXmlExport;
            localizedConfig.PhotometryExportDisabled = rawConfig.PhotometryExportDisabled;
            localizedConfig.PdfExportDisabled = rawConfig.PdfExportDisabled;
            localizedConfig.ComprehensiveSearch = rawConfig.ComprehensiveSearch;
            localizedConfig.DatabaseForManufacturerInfo = rawConfig.DatabaseForManufacturerInfo;
            // ManufacturerDisplayName is the only field resolved as mandatory, so only its lookups
            // can throw LanguageMissingException here.
            localizedConfig.ManufacturerDisplayName = GetMandatoryLocalizedValue(rawConfig.ManufacturerDisplayName, lcid);
            // Each group name resolves on its own; a group with no entry for the id or either
            // fallback key gets an empty string rather than an error.
            localizedConfig.Group1DisplayName = GetOptionalLocalizedValue(rawConfig.Group1Names, lcid);
            localizedConfig.Group2DisplayName = GetOptionalLocalizedValue(rawConfig.Group2Names, lcid);
            localizedConfig.Group3DisplayName = GetOptionalLocalizedValue(rawConfig.Group3Names, lcid);
            localizedConfig.Group4DisplayName = GetOptionalLocalizedValue(rawConfig.Group4Names, lcid);
            localizedConfig.Group5DisplayName = GetOptionalLocalizedValue(rawConfig.Group5Names, lcid);
            localizedConfig.Group6DisplayName = GetOptionalLocalizedValue(rawConfig.Group6Names, lcid);
            localizedConfig.Group7DisplayName = GetOptionalLocalizedValue(rawConfig.Group7Names, lcid);
            localizedConfig.Group8DisplayName = GetOptionalLocalizedValue(rawConfig.Group8Names, lcid);
            localizedConfig.Group9DisplayName = GetOptionalLocalizedValue(rawConfig.Group9Names, lcid);
            localizedConfig.Group10DisplayName = GetOptionalLocalizedValue(rawConfig.Group10Names, lcid);
            localizedConfig.Group11DisplayName = GetOptionalLocalizedValue(rawConfig.Group11Names, lcid);
            localizedConfig.Group12DisplayName = GetOptionalLocalizedValue(rawConfig.Group12Names, lcid);
            localizedConfig.Group13DisplayName = GetOptionalLocalizedValue(rawConfig.Group13Names, lcid);
            localizedConfig.Group14DisplayName = GetOptionalLocalizedValue(rawConfig.Group14Names, lcid);
            localizedConfig.Group15DisplayName = GetOptionalLocalizedValue(rawConfig.Group15Names, lcid);
            localizedConfig.Group16DisplayName = GetOptionalLocalizedValue(rawConfig.Group16Names, lcid);
            localizedConfig.Group17DisplayName = GetOptionalLocalizedValue(rawConfig.Group17Names, lcid);
            localizedConfig.Group18DisplayName = GetOptionalLocalizedValue(rawConfig.Group18Names, lcid);
            localizedConfig.Group19DisplayName = GetOptionalLocalizedValue(rawConfig.Group19Names, lcid);
            localizedConfig.Group20DisplayName = GetOptionalLocalizedValue(rawConfig.Group20Names, lcid);
            localizedConfig.ManufacturerDisplayName = GetMandatoryLocalizedValue(rawConfig.ManufacturerDisplayName, lcid);
            localizedConfig.WebsiteLink = GetOptionalLocalizedValue(rawConfig.WebsiteLinks, lcid);
            localizedConfig.AboutPageLink = GetOptionalLocalizedValue(rawConfig.AboutPageLinks, lcid);
            localizedConfig.ManufacturerNamePdf = GetOptionalLocalizedValue(rawConfig.ManufacturerNamePdf, lcid);
            localizedConfig.ManufacturerAddress = GetOptionalLocalizedValue(rawConfig.ManufacturerAddress, lcid);
            localizedConfig.ManufacturerMail = GetOptionalLocalizedValue(rawConfig.ManufacturerMail, lcid);
            localizedConfig.ManufacturerPhone = GetOptionalLocalizedValue(rawConfig.ManufacturerPhone, lcid);


            localizedConfig.HeaderColor = rawConfig.HeaderColor;
            localizedConfig.Foreground = rawConfig.Foreground;
            localizedConfig.HoverButtonForeground = rawConfig.HoverButtonForeground;
            localizedConfig.Background = rawConfig.Background;
            localizedConfig.HoverButtonBackground = rawConfig.HoverButtonBackground;
            localizedConfig.LinkTextColor = rawConfig.LinkTextColor;
            localizedConfig.HeaderHeight = rawConfig.HeaderHeight;
            localizedConfig.LogoHeight = rawConfig.LogoHeight;
            localizedConfig.LogoMarginLeft = rawConfig.LogoMarginLeft;
            localizedConfig.LogoMarginTop = rawConfig.LogoMarginTop;

            // Checked again because rawConfig does not have to come from ReadConfiguration.
            if (rawConfig.SupportedLanguages is not null && rawConfig.SupportedLanguages.Any())
                localizedConfig.SupportedLanguages = rawConfig.SupportedLanguages;
            else
                throw new ConfigurationFieldMissingException(nameof(RawConfiguration.SupportedLanguages));

            localizedConfig.PictureSearchLevel1GroupKey = rawConfig.PictureSearchLevel1GroupKey;
            localizedConfig.PictureSearchLevel2GroupKey = rawConfig.PictureSearchLevel2GroupKey;
            localizedConfig.ShowStartPage = rawConfig.ShowStartPage;
            localizedConfig.ShowStartPageInMenu = rawConfig.ShowStartPageInMenu;
            localizedConfig.MenuBackground = rawConfig.MenuBackground;
            localizedConfig.MenuButtonForeground = rawConfig.MenuButtonForeground;
            localizedConfig.MenuButtonBackground = rawConfig.MenuButtonBackground;
            localizedConfig.MenuButtonForegroundSelected = rawConfig.MenuButtonForegroundSelected;
            localizedConfig.MenuButtonBackgroundSelected = rawConfig.MenuButtonBackgroundSelected;
            localizedConfig.PictureSearchItemBorder = rawConfig.PictureSearchItemBorder;
            localizedConfig.PictureSearchItemForeground = rawConfig.PictureSearchItemForeground;
            localizedConfig.PictureSearchItemBackground = rawConfig.PictureSearchItemBackground;
            localizedConfig.PictureSearchItemForegroundHover = rawConfig.PictureSearchItemForegroundHover;
            localizedConfig.PictureSearchItemBackgroundHover = rawConfig.PictureSearchItemBackgroundHover;
            return localizedConfig;
        }

        /// <summary>
        /// Returns the resolved text, or an empty string when neither the id nor either fallback
        /// key exists.
        /// </summary>
        public string GetOptionalLocalizedValue(Dictionary<int, string> values, int lcid)
        {
            if (TryGetLocalizedValue(values, lcid, out string localizedValue))
                return localizedValue;
            return string.Empty;
        }

        /// <summary>
        /// Uses the same lookup as the optional variant, but a miss throws LanguageMissingException
        /// instead of yielding an empty string.
        /// </summary>
        public string GetMandatoryLocalizedValue(Dictionary<int, string> values, int lcid)
        {
            if (TryGetLocalizedValue(values, lcid, out string localizedValue))
                return localizedValue;
            throw new LanguageMissingException("Field in configuration is not entered in needed language or one of the fallbacks!");
        }

        /// <summary>
        /// Looks up the exact id first, then key 2057, then key 0. For example, id 1031 with
        /// entries {2057: "A", 0: "B"} yields "A"; with only {0: "B"} it yields "B"; with no
        /// entries it returns false and an empty string. A null dictionary throws
        /// NullReferenceException from TryGetValue.
        /// </summary>
        private static bool TryGetLocalizedValue(Dictionary<int, string> values, int lcid, out string value)
        {
            if (values.TryGetValue(lcid, out string? localValue))
            {
                value = localValue;
                return true;
            }
            else if (values.TryGetValue(2057, out string? defaultValue))
            {
                value = defaultValue;
                return true;
            }
            else if (values.TryGetValue(0, out string? neutralValue))
            {
                value = neutralValue;
                return true;
            }
            // The out value must be assigned on every path, so a miss sets an empty string
            // alongside false.
            value = string.Empty;
            return false;
        }
    }
}
