/*
 * Reads and writes a single M3D model document stored as a compound file. Loading walks the root
 * storage and dispatches each entry by name to a loader that fills one property (model geometry,
 * rotate parameters, transformation, light-emitting data, previews, textures); most loaders count
 * their entry in _readEntries, and an unknown entry name throws. Saving requires an empty root,
 * stamps a fixed class ID and writes each part that is set, skipping null ones. The class also
 * recolours Huddle materials and extracts integer and Guid identifiers from SAT text lines through
 * two regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Abstract.CompoundFile;
using M3DToolBox.Abstract.DataItem;
using M3DToolBox.Abstract.RalneRen;
using M3DToolBox.Abstract.Enums;
using M3DToolBox.Abstract.MathTypes;
using M3DToolBox.Abstract.Textures;
using M3DToolBox.Constants;
using M3DToolBox.Exceptions;
using M3DToolBox.Extensions;
using M3DToolBox.Impl.DataItem;
using M3DToolBox.Impl.RalneRen;
using M3DToolBox.Impl.MathTypes;
using M3DToolBox.Impl.Textures;
using M3DToolBox.Impl._3DModel;
using M3DToolBox.CompoundFile;

namespace M3DToolBox.Impl
{
    public class M3dDescr : CompoundBase, IM3dDescr
    {
        /// <summary>
        /// Class ID assigned to the root storage on every save.
        /// </summary>
        private readonly Guid DefaultGuid = new("CA1F747A-7D14-4313-BDF3-E4E9E9F17663");

        private readonly Regex _lesRegex;
        private readonly Regex _textureRegex;

        public IM4dDescr? Parent { get; set; }
        
        public IModelDataContainer? ModelContainer { get; set; }

        public IUldDataItemRotateParams? RotateParams { get; set; }

        public ITransformation? Transformation { get; set; }

        public IDataItem? DataItem { get; set; }

        public IList<ITexture> Textures { get; set; }

        public string FileName { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Both regular expressions capture whitespace-separated fields, and the ID is taken from
        /// the last group: a run of digits for LES lines, a brace-wrapped token for texture lines.
        /// </summary>
        public M3dDescr(IM4dDescr? parent = null)
        {
            Parent = parent;
            Textures = new List<ITexture>();
            _textureRegex = new Regex("(\\S*)\\s(\\S*)\\s(\\S*)\\s(\\S*)\\s(\\S*)\\s(\\S*)\\s({\\S*})", RegexOptions.Multiline);
            _lesRegex = new Regex("(\\S*)\\s(\\S*)\\s(\\S*)\\s(\\S*)\\s(\\S*)\\s(\\d+)", RegexOptions.Multiline);
        }

        /// <summary>
        /// The storage-based constructors load entries but, unlike LoadFile, do not throw when
        /// nothing was recognised.
        /// </summary>
        public M3dDescr(IM4dDescr parent, ICFStorage storage) : this(parent)
        {
            storage.VisitEntriesSafe(LoadArticle);
        }

        public M3dDescr(ICFStorage storage) : this()
        {
            storage.VisitEntriesSafe(LoadArticle);
        }

        public void LoadFile(string fileName)
        {
            FileName = fileName;
            using var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            LoadFile(stream);
        }

        /// <summary>
        /// IsValid needs at least one counted entry; Attributes and Previews are never counted, so
        /// a file holding only those is rejected.
        /// </summary>
        private void LoadFile(Stream stream)
        {
            using CompoundFile.CompoundFile cf = CompoundFile.CompoundFile.OpenStream(stream);
            cf.RootStorage.VisitEntriesSafe(LoadArticle);

            if (!IsValid)
                throw new InvalidM3DException("File does not contain an M3D");
        }

        public void LoadFile(byte[] data)
        {
            using var stream = new MemoryStream(data, false);
            LoadFile(stream);
        }

        /// <summary>
        /// The root must be empty because parts are created under fixed names. Attributes are
        /// always written, while the model, rotate parameters, transformation, light data, previews
        /// and textures are written only when present.
        /// </summary>
        public void SerializeData(ICFStorage root)
        {
            if (!root.IsEmpty())
                throw new ArgumentException("Root storage is not empty", nameof(root));
            root.Clsid = DefaultGuid;

            SaveAttributes(root);
            SaveModel(root);
            SaveRotateParams(root);
            SaveTransformations(root);
            SaveLightEmittingObjData(root);
            SavePreviews(root);
            SaveTextures(root);
        }

        private void SaveModel(ICFStorage root)
        {
            if (ModelContainer == null)
                return;
            using ICFStream stream = root.CreateStream("SATVolume");
            using var writer = new BinaryWriter(stream.BaseStream);
            ModelContainer.Write(writer);
        }

        private void SaveTextures(ICFStorage root)
        {
            if (Textures.Count == 0)
                return;

            ICFStorage texturesStorage = root.CreateStorage("TextureMan");

            // Textures are stored in child storages Texture0, Texture1, … in list order; loading
            // adds them back in the order the storages are visited.
            for (int i = 0; i < Textures.Count; i++)
            {
                var texture = Textures[i];
                ICFStorage textureStorage = texturesStorage.CreateStorage("Texture" + i.ToString(CultureInfo.InvariantCulture));
                texture.Save(textureStorage);
            }
        }

        private void SaveLightEmittingObjData(ICFStorage root)
        {
            if (DataItem == null)
                return;

            using ICFStream stream = root.CreateStream("LightEmittingObjData");
            using var writer = new BinaryWriter(stream.BaseStream);
            DataItem.Write(writer);
        }

        private void SaveTransformations(ICFStorage root)
        {
            if (Transformation == null)
                return;

            using ICFStream stream = root.CreateStream("TransformationData");
            using var writer = new BinaryWriter(stream.BaseStream);
            Transformation.Write(writer);
        }

        private void SaveRotateParams(ICFStorage root)
        {
            if (RotateParams == null)
                return;

            using ICFStream stream = root.CreateStream("RotateParams");
            using var writer = new BinaryWriter(stream.BaseStream);
            RotateParams.Write(writer);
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

        /// <summary>
        /// GetBuffer returns the whole internal buffer, which can be longer than the data, so it is
        /// sliced to ms.Length and copied before the stream is cleared.
        /// </summary>
        public byte[] SaveToArray()
        {
            using MemoryStream ms = new MemoryStream();
            using CompoundFile.CompoundFile cf = CompoundFile.CompoundFile.Create(ms, OpenMcdf.Version.V3);
            SerializeData(cf.RootStorage);
            cf.Save();
            var array = ms.GetBuffer().AsSpan().Slice(0, (int)ms.Length).ToArray();
            ms.SetLength(0);
            return array;
        }
        private void LoadArticle(ICFItem obj)
        {
            switch (obj.Name)
            {
                case "Attributes":
                    LoadAttributes(obj.AsStream.BaseStream);
                    break;
                case "SATVolume":
                    LoadModel(obj.AsStream.BaseStream);
                    break;
                case "RotateParams":
                    LoadRotateParams(obj.AsStream.BaseStream);
                    break;
                case "TransformationData":
                    LoadTransformationData(obj.AsStream.BaseStream);
                    break;
                // The version comes from Attributes only if that entry was visited earlier;
                // otherwise GetVersion gives 0 and the light data is read as version 0x10000.
                case "LightEmittingObjData":
                    int version = GetVersion();
                    if (version == 0)
                        version = 0x10000;
                    LoadLightEmittingObjData(obj.AsStream.BaseStream, version);
                    break;
                case "Previews":
                    LoadPreviewsStorage(obj.AsStorage);
                    break;
                case "TextureMan":
                    obj.AsStorage.VisitEntriesSafe(LoadTextures);
                    break;
                // Any entry name not listed above aborts the whole load with InvalidM3DException.
                default:
                    throw new InvalidM3DException("Unknown entry");

            }
        }

        /// <summary>
        /// Non-storage entries under TextureMan are ignored; each storage becomes a Texture owned
        /// by this descriptor and counts as one read entry.
        /// </summary>
        internal void LoadTextures(ICFItem item)
        {
            if (!item.IsStorage)
                return;
            var texture = new Texture(this);
            texture.Load(item.AsStorage);
            Textures.Add(texture);
            _readEntries++;
        }

        internal void LoadModel(Stream stream)
        {
            var container = new ModelDataContainer();
            container.Read(stream);
            ModelContainer = container;
            _readEntries++;
        }

        internal void LoadRotateParams(Stream stream)
        {
            RotateParams = new UldDataItemRotateParams();
            using var reader = new BinaryReader(stream);
            RotateParams.Read(reader);
            _readEntries++;
        }

        internal void LoadTransformationData(Stream stream)
        {
            var transformation = new Transformation();
            // Transformation is assigned only after reading finishes, so if Read or
            // CheckForParsingError throws, the property keeps its previous value.
            using (var reader = new BinaryReader(stream))
            {
                transformation.Read(reader);
                reader.CheckForParsingError();
            }
            Transformation = transformation;
            _readEntries++;
        }

        internal void LoadLightEmittingObjData(Stream stream, int version)
        {
            var dataItem = new DataItem.DataItem();
            using var reader = new BinaryReader(stream);
            dataItem.Read(reader, version, this);
            DataItem = dataItem;
            
            _readEntries++;
        }

        /// <summary>
        /// Only Huddle geometry is changed; a null container also returns here, since null differs
        /// from Huddle. Each material whose base color equals oldColor gets newColor and a Rho
        /// value recomputed from that color and truncated to int.
        /// </summary>
        public void ChangeColor(uint oldColor, uint newColor)
        {
            if (ModelContainer?.Format != GeometricFileType.Huddle)
                return;
                
            for (int i = 0; i < ModelContainer.HuddleGeometry.Materials.Count; i++)
            {
                IHuddleMaterial material = ModelContainer.HuddleGeometry.Materials[i];
                if (material.BaseColor.ToUInt32() != oldColor)
                    continue;
                material.SetBaseColor(newColor);
                material.SetRho((int)material.CalculateRhoFromRGB(new Color3D(newColor)));
            }
        }

        /// <summary>
        /// Only SAT geometry yields these IDs. Each one is the digit run ending an LES attribute
        /// line, parsed with Convert.ToInt32, which throws OverflowException during enumeration for
        /// values beyond int range.
        /// </summary>
        public IEnumerable<int> GetLeoIDs()
        {
            if (ModelContainer?.Format != GeometricFileType.Sat)
                return Array.Empty<int>();
            return FilterSatContent("LES_Attribute-dlx-attrib", _lesRegex, Convert.ToInt32);
        }

        /// <summary>
        /// Huddle models take IDs from the loaded Textures' parameters, SAT models parse them out
        /// of the text, and any other format yields none.
        /// </summary>
        public IEnumerable<Guid> GetTextureIDs()
        {
            if (ModelContainer == null)
                return Array.Empty<Guid>();
            return ModelContainer.Format switch
            {
                GeometricFileType.Huddle => Textures.Select(x => x.Params.TextureId),
                GeometricFileType.Sat => FilterSatContent("TextureParams_Attribute-dlx-attrib", _textureRegex, x => new Guid(x)),
                _ => Array.Empty<Guid>()
            };
        }

        /// <summary>
        /// Keeps the SAT lines that start with the tag (ordinal comparison), rejoins them with
        /// newlines and maps the last capture group of each regex match through newCallback. The
        /// result is lazy, so conversion errors appear only while the caller enumerates it.
        /// ModelContainer must be non-null; both callers check this first.
        /// </summary>
        private IEnumerable<T> FilterSatContent<T>(string tag, Regex regex, Func<string, T> newCallback)
        {
            var enumerable = ModelContainer.SatContent.Split(ConstantValues.NewLineArray, StringSplitOptions.None).Where(x => x.StartsWith(tag, StringComparison.Ordinal));
            string combined = string.Join("\n", enumerable);
            return regex.Matches(combined).Cast<Match>().Select(x => x.Groups.Cast<Group>().Last()).Select(x => newCallback(x.Value));
        }
    }
}
