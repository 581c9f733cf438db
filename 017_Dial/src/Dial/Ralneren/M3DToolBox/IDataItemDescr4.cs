namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// A data item (one model of a package) for COM callers. Vectors are object[] of three doubles
    /// (X, Y, Z); axis rotate parameters are object[] { short rotatable, Min, Max, Step, Default }.
    /// </summary>
    public interface IDataItemDescr4
    {
        object Parent { get; }

        object LEODescrs { get; }

        object TextureDescrs { get; }

        string Name { get; set; }

        object Position { get; set; }

        object Rotation { get; set; }

        object Size { get; set; }

        object XAxisRotateParams { get; set; }

        object YAxisRotateParams { get; set; }

        object ZAxisRotateParams { get; set; }

        object Attributes { get; }

        int GeometryType { get; }

        bool Rotatable { get; }

        object UsedTextures { get; }

        object LeoIDs { get; }

        void LoadFile(string fileName);

        void SaveFile(string fileName);

        object GetAttribute(string attributeName);

        void SetAttribute(string attributeName, object value);

        object SaveVolumeToSafearray();

        object AddLEODescr();

        void RemoveLEODescrByIndex(int index);

        void RemoveLEODescrByObject(object leoDescr);

        object AddTextureDescr();

        void RemoveTextureDescrByIndex(int index);

        void RemoveTextureDescrByObject(object textureDescrs);

        void LoadSafeArray(ref object data);

        object SaveSafeArray();

        void LoadVolumeFromSafearray(ref object data);
    }
}
