/*
 * Declares what a model exposes to COM callers: its name, size, version, geometry type and
 * attributes; light-emitting objects, textures and previews, each added by a call and removed by
 * index or by object; and loading and saving through files or safe arrays.
 */
namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// A model (M3D) for COM callers. Vectors are object[] of three doubles (X, Y, Z); byte data
    /// is passed as object (byte[]); collections are IStaticCollection.
    /// </summary>
    public interface IM3DDescr5
    {
        string Name { get; set; }

        object LEODescrs { get; }

        object TextureDescrs { get; }

        object Previews { get; }

        int Version { get; }

        object Size { get; set; }

        object Attributes { get; }

        int GeometryType { get; }

        object UsedTextures { get; }

        object LeoIDs { get; }

        void LoadFile(string filename);

        void SaveFile(string filename);

        object GetAttribute(string attributeName);

        /// <summary>
        /// Unlike IDataItemDescr4.SetAttribute, this takes the value by ref, so implementations and
        /// callers must use the ref form.
        /// </summary>
        void SetAttribute(string attributeName, ref object value);

        object SaveVolumeToSafearray();

        object AddLEODescr();

        void RemoveLEODescrByIndex(int index);

        void RemoveLEODescrByObject(object leoDescr);

        object AddTextureDescr();

        void RemoveTextureDescrByIndex(int index);

        void RemoveTextureDescrByObject(object textureDescr);

        object AddPreview();

        void RemovePreviewByIndex(int index);

        void RemovePreviewByObject(object preview);

        void ImportFile(string filename);

        void LoadSafeArray(ref object data);

        object SaveSafeArray();

        void LoadVolumeFromSafearray(ref object data);

        /// <summary>
        /// Colors are passed as unsigned 32-bit values.
        /// </summary>
        void ChangeColor(uint oldColor, uint newColor);
    }
}
