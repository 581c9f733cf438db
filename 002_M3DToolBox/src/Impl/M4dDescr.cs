/*
 * Reads and writes an M4D document, a compound file that bundles several M3D descriptors. Under a
 * DataItems storage each model lives in a child storage named DataItem0, DataItem1, …, and a
 * DataItemDirectory stream maps those names to the models' display names. Loading visits the root,
 * builds an M3dDescr with this as parent for each DataItem storage and applies names from the
 * directory. Saving writes Attributes, then the items with their directory, then previews.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.CompoundFile;
using M3DToolBox.CompoundFile;
using M3DToolBox.Exceptions;
using M3DToolBox.Extensions;

namespace M3DToolBox.Impl
{
    public class M4dDescr : CompoundBase, IM4dDescr
    {
        private readonly Dictionary<string, string> _dataItemAttributes;

        public IList<IM3dDescr> DataItems { get; set; }

        public string FileName { get; set; } = string.Empty;

        public M4dDescr()
        {
            DataItems = new List<IM3dDescr>();
            _dataItemAttributes = new Dictionary<string, string>();
        }

        public M4dDescr(ICFStorage storage) : this()
        {
            storage.VisitEntriesSafe(LoadArticle);
        }

        public void LoadFile(string fileName)
        {
            FileName = fileName;
            using var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            LoadFile(stream);
        }

        public void LoadFile(byte[] data)
        {
            using var stream = new MemoryStream(data, false);
            LoadFile(stream);
        }

        /// <summary>
        /// _readEntries stays zero only if neither a data item nor the directory was read. A file
        /// with a directory but no item storages passes the first check and fails the second.
        /// </summary>
        private void LoadFile(Stream stream)
        {
            using CompoundFile.CompoundFile cf = CompoundFile.CompoundFile.OpenStream(stream);
            cf.RootStorage.VisitEntriesSafe(LoadArticle);
            if (!IsValid)
                throw new InvalidM4DException("File does not contain an M4D");

            if (DataItems.Count == 0)
                throw new MissingDataItemsException("M4D does not contain any dataitem");
        }

        public void SerializeData(ICFStorage root)
        {
            if (!root.IsEmpty())
                throw new ArgumentException("Root storage is not empty", nameof(root));

            SaveAttributes(root);
            SaveDataItems(root);
            SavePreviews(root);
        }

        private void SaveDataItems(ICFStorage root)
        {
            if (DataItems.Count == 0)
                return;
            
            // _dataItemAttributes is emptied so the directory holds only the items written now.
            ICFStorage dataItemsStorage = root.CreateStorage("DataItems");
            _dataItemAttributes.Clear();
            SaveDataItem(dataItemsStorage);
        }

        private void SaveDataItem(ICFStorage storage)
        {
            // Cast throws InvalidCastException if any item is an IM3dDescr other than M3dDescr.
            var dataItemList = DataItems.Cast<M3dDescr>().ToList();
            for (int i = 0; i < dataItemList.Count; i++)
            {
                var item = dataItemList[i];
                _dataItemAttributes.Add("DataItem" + i.ToString(), item.Name);
                ICFStorage newStorage = storage.CreateStorage("DataItem" + i.ToString());
                item.SerializeData(newStorage);
            }

            using ICFStream attributeStream = storage.CreateStream("DataItemDirectory");
            using var writer = new BinaryWriter(attributeStream.BaseStream);
            writer.Write((uint)_dataItemAttributes.Count);
            for (int i = 0; i < _dataItemAttributes.Count; i++)
            {
                var item = _dataItemAttributes.ElementAt(i);
                // Uses the same length reservation as attribute saving: 8 bytes plus two per
                // character of each non-empty key and value.
                int addLength = 8;
                if (!string.IsNullOrEmpty(item.Key))
                    addLength += item.Key.Length * 2;
                if (!string.IsNullOrEmpty(item.Value))
                    addLength += item.Value.Length * 2;

                writer.BaseStream.SetLength(writer.BaseStream.Position + addLength);
                writer.WriteUldString(item.Key);
                writer.WriteUldString(item.Value);
            }
        }

        private void SaveFile()
        {
            using CompoundFile.CompoundFile cf = CompoundFile.CompoundFile.Create(FileName, OpenMcdf.Version.V3);
            SerializeData(cf.RootStorage);
            cf.Save();
        }

        public void SaveFile(string fileName)
        {
            FileName = fileName;
            SaveFile();
        }

        public byte[] SaveToArray()
        {
            using MemoryStream ms = new MemoryStream();
            using CompoundFile.CompoundFile cf = CompoundFile.CompoundFile.Create(ms, OpenMcdf.Version.V3);
            SerializeData(cf.RootStorage);
            cf.Save();
            var array = ms.GetBuffer().AsSpan().Slice(0, (int)ms.Length).ToArray();
            return array;
        }

        private void LoadArticle(ICFItem obj)
        {
            switch (obj.Name)
            {
                case "Attributes":
                    LoadAttributes(obj.AsStream.BaseStream);
                    break;
                case "Previews":
                    LoadPreviewsStorage(obj.AsStorage);
                    break;
                case "DataItems":
                    obj.AsStorage.VisitEntriesSafe(LoadDataItems);
                    break;
                default:
                    throw new InvalidM4DException("Unknown entry");
            }
        }

        private void LoadDataItems(ICFItem dataItem)
        {
            // The directory is matched first because its name also starts with DataItem.
            if (dataItem.Name.Equals("DataItemDirectory"))
            {
                using var reader = new BinaryReader(dataItem.AsStream.BaseStream);
                LoadDataItemAttributes(reader);
            }
            else if (dataItem.Name.StartsWith("DataItem"))
            {
                var newDataItem = new M3dDescr(this, dataItem.AsStorage);
                _readEntries++;
                DataItems.Add(newDataItem);
            }
            else
            {
                throw new ParsingException("Unknown entry");
            }
        }

        /// <summary>
        /// Names are applied by position, not by key: the i-th directory entry names DataItems[i]
        /// only if that item was already loaded, so entries read before the storages leave names
        /// unset. A repeated key throws from Dictionary.Add, and the directory counts as one read
        /// entry.
        /// </summary>
        private void LoadDataItemAttributes(BinaryReader reader)
        {
            uint dataItemCount = reader.ReadUInt32();
            if (dataItemCount == 0)
                return;
            for (int i = 0; i < dataItemCount; i++)
            {
                string key = reader.ReadUldString();
                string value = reader.ReadUldString();
                _dataItemAttributes.Add(key, value);
                if (i < DataItems.Count)
                    DataItems[i].Name = value;
            }
            reader.CheckForParsingError();
            _readEntries++;
        }

    }
}
