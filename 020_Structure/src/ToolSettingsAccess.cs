using System;
using System.Collections.Generic;
using System.IO;

namespace Structure
{
    /// <summary>
    /// The tools' options (MergeLEDs, LicenseKey, the test ULD's TestID and LastLuminaireTest), kept
    /// as name/value pairs in one settings file of the user's, read on first use and written by
    /// SaveSettings. An option that was never set reads as null.
    /// </summary>
    public static class ToolSettingsAccess
    {
        private static readonly string _settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Structure", "ToolSettings.bin");
        private static Dictionary<string, object> _options;

        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static object GetOption(string key)
        {
            return Options.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// An option that is not set, or not of type T, gives defaultValue.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static T GetOptionSave<T>(string key, T defaultValue)
        {
            return GetOption(key) is T value ? value : defaultValue;
        }

        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void SetOption(string key, object value)
        {
            Options[key] = value;
        }

        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public static void SaveSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsFile));
            Helper.Serialize(Options, _settingsFile);
        }

        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        private static Dictionary<string, object> Options
        {
            get
            {
                if (_options == null)
                    _options = System.IO.File.Exists(_settingsFile) ? (Dictionary<string, object>)Helper.Deserialize(_settingsFile) : new Dictionary<string, object>();
                return _options;
            }
        }
    }
}
