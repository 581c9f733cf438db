/*
 * Loads and saves a texture as entries of a compound file storage, either as a whole file through
 * LoadFile and SaveFile or inside a larger storage through Load and Save. Save writes the Params
 * stream with both version numbers and the TextureData, then the Bitmap stream only when Picture
 * is set, then the previews from PreviewsBase. Load walks the storage's entries by name and fills
 * the same members, so versions, Params and Picture survive a round trip.
 */
using System;
using System.IO;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.CompoundFile;
using M3DToolBox.Abstract.Textures;
using M3DToolBox.Constants;
using M3DToolBox.Exceptions;
using M3DToolBox.Extensions;
using M3DToolBox.Impl.Previews;

namespace M3DToolBox.Impl.Textures
{
    /// <summary>
    /// A texture storage: Params (version major and minor as ushorts, then the texture data),
    /// Bitmap (the picture file's bytes) and Previews. A texture file holds the same entries in its
    /// root storage.
    /// </summary>
    public class Texture : PreviewsBase, ITexture
    {
        public IM3dDescr Parent { get; }

        public ushort VersionMajor { get; set; } = ConstantValues.TextureVersionMajor;

        public ushort VersionMinor { get; set; } = ConstantValues.TextureVersionMinor;

        public byte[] Picture { get; set; }

        public ITextureData Params { get; set; } = new TextureData();

        public Texture(IM3dDescr parent)
        {
            Parent = parent;
        }

        public void LoadFile(string filename)
        {
            using CompoundFile.CompoundFile cf = CompoundFile.CompoundFile.OpenFile(filename);
            // Load runs while the compound file is still open; the file is disposed when the
            // method returns.
            Load(cf.RootStorage);
        }

        public void SaveFile(string filename)
        {
            using CompoundFile.CompoundFile cf = CompoundFile.CompoundFile.Create(filename, OpenMcdf.Version.V3);
            Save(cf.RootStorage);
            // The compound file is saved after every entry has been created and before the using
            // block disposes it.
            cf.Save();
        }

        /// <summary>
        /// Pictures larger than DefaultPictureSize are scaled down to it.
        /// </summary>
        public void ImportPicture(string filename) => Picture = Preview.ReadPicture(filename, ConstantValues.DefaultPictureSize);

        /// <summary>
        /// A new id, and the file's name without extension as the texture's name.
        /// </summary>
        public void InitTextureIdAndName(string filename)
        {
            Params.TextureId = Guid.NewGuid();
            Params.Name = Path.GetFileNameWithoutExtension(filename);
        }

        /// <summary>
        /// Picture must be set first, by ImportPicture or by a Load that found a Bitmap entry,
        /// since File.WriteAllBytes does not accept null.
        /// </summary>
        public void ExportPicture(string filename) => File.WriteAllBytes(filename, Picture);

        public void Save(ICFStorage storage)
        {
            using (ICFStream stream = storage.CreateStream(ConstantValues.ParamsKey))
            using (var writer = new BinaryWriter(stream.BaseStream))
            {
                // The Params stream is sized to SizeOfStream(this) before the two ushorts and the
                // TextureData are written into it.
                writer.BaseStream.SetLength(MxdSizeCalculator.SizeOfStream(this));
                writer.Write(VersionMajor);
                writer.Write(VersionMinor);
                Params.Write(writer);
            }

            // Without a picture no Bitmap entry is created, so loading that storage later leaves
            // Picture as it was.
            if (Picture != null)
            {
                using ICFStream stream = storage.CreateStream(ConstantValues.BitmapKey);
                stream.BaseStream.Write(Picture, 0, Picture.Length);
            }

            SavePreviews(storage);
        }

        public void Load(ICFStorage storage)
        {
            // Each entry is handled by its name; any entry other than Params, Bitmap and Previews
            // throws InvalidTextureException, so a storage with extra entries cannot be loaded.
            storage.VisitEntriesSafe(item =>
            {
                switch (item.Name)
                {
                    case ConstantValues.ParamsKey:
                        using (var reader = new BinaryReader(item.AsStream.BaseStream))
                        {
                            VersionMajor = reader.ReadUInt16();
                            VersionMinor = reader.ReadUInt16();
                            // The minor version, not the major, is what TextureData.Read receives.
                            Params.Read(reader, VersionMinor);
                            reader.CheckForParsingError();
                        }
                        break;
                    case ConstantValues.BitmapKey:
                        Picture = item.AsStream.BaseStream.ToArray();
                        break;
                    case ConstantValues.PreviewsKey:
                        LoadPreviewsStorage(item.AsStorage);
                        break;
                    default:
                        throw new InvalidTextureException(ConstantValues.UnknownEntryMessage);
                }
            });
        }
    }
}
