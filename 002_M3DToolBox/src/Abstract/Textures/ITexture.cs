/*
 * Declares a texture of an IM3dDescr with major and minor version numbers, picture bytes,
 * parameters and previews, kept in files or compound storages, whose picture can be imported and
 * exported.
 */
using M3DToolBox.Abstract.CompoundFile;
using M3DToolBox.Abstract.Previews;

namespace M3DToolBox.Abstract.Textures;

public interface ITexture
{
    IM3dDescr Parent { get; }

    ushort VersionMajor { get; set; }

    ushort VersionMinor { get; set; }

    byte[] Picture { get; set; }

    ITextureData Params { get; set; }

    IList<IPreview> Previews { get; set; }

    void LoadFile(string filename);

    void SaveFile(string filename);

    void ImportPicture(string filename);

    void InitTextureIdAndName(string filename);

    void ExportPicture(string filename);

    void Save(ICFStorage storage);

    void Load(ICFStorage storage);
}
