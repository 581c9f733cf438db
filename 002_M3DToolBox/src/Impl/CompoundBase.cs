/*
 * Shared base for the compound-file documents: it keeps a string-to-string attribute table and
 * reads or writes it as a count followed by key/value string pairs. It also exposes the "Version"
 * entry parsed as hexadecimal. Subclasses increment _readEntries from their own loaders, and
 * IsValid reads that counter; attribute loading never adds to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.CompoundFile;
using M3DToolBox.Constants;
using M3DToolBox.CompoundFile;
using M3DToolBox.Extensions;

namespace M3DToolBox.Impl
{
    #nullable enable
    public abstract class CompoundBase : PreviewsBase, ICompoundBase
    {
        protected int _readEntries;
        protected bool IsValid => _readEntries != 0;

        /// <summary>
        /// A count of zero returns before Attributes is touched, so the current dictionary
        /// survives. Otherwise the dictionary is replaced, and a repeated key makes Dictionary.Add
        /// throw. Disposing the BinaryReader also closes the given stream.
        /// </summary>
        internal void LoadAttributes(Stream stream)
        {
            using var reader = new BinaryReader(stream);
            uint numAttributes = reader.ReadUInt32();
            if (numAttributes == 0)
                return;

            Attributes = new Dictionary<string, string>();
            for (int i = 0; i < numAttributes; i++)
            {
                string key = reader.ReadUldString();
                string value = reader.ReadUldString();
                Attributes.Add(key, value);
            }

            reader.CheckForParsingError();
        }

        protected void SaveAttributes(ICFStorage root)
        {
            using ICFStream stream = root.CreateStream("Attributes");
            using var writer = new BinaryWriter(stream.BaseStream);
            SaveAttributes(writer);
        }

        private void SaveAttributes(BinaryWriter writer)
        {
            // Saving changes Attributes itself: a missing Version is added as 0x20000, and a
            // 0x10000 one is raised to 0x20000. Any other version is written unchanged.
            if (Attributes.All(x => x.Key != "Version"))
                Attributes.Add("Version", 0x20000.ToString(ConstantValues.HexFormatString, CultureInfo.InvariantCulture));

            if (Attributes["Version"] == 0x10000.ToString(ConstantValues.HexFormatString, CultureInfo.InvariantCulture))
                Attributes["Version"] = 0x20000.ToString(ConstantValues.HexFormatString, CultureInfo.InvariantCulture);

            writer.Write((uint)Attributes.Count);
            for (int i = 0; i < Attributes.Count; i++)
            {
                var item = Attributes.ElementAt(i);
                // Before each pair is written, the stream length is set to the current position
                // plus 8 bytes, plus two bytes per character of each non-empty string; for key
                // "Name" and value "Cube" that is 8 + 8 + 8 = 24.
                int positionStringLength = 8;
                if (!string.IsNullOrEmpty(item.Key))
                    positionStringLength += item.Key.Length * 2;
                if (!string.IsNullOrEmpty(item.Value))
                    positionStringLength += item.Value.Length * 2;
                writer.BaseStream.SetLength(writer.BaseStream.Position + positionStringLength);
                writer.WriteUldString(item.Key);
                writer.WriteUldString(item.Value);
            }
        }

        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Returns 0 both when Version is absent and when it is not valid hexadecimal, so callers
        /// cannot tell those cases apart from a stored zero.
        /// </summary>
        public int GetVersion()
        {
            if (!Attributes.TryGetValue("Version", out var versionString))
                return 0;
            if(!int.TryParse(versionString, NumberStyles.HexNumber, null, out var version))
                return 0;

            return version;
        }
    }
}
