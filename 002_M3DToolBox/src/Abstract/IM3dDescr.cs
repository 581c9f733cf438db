/*
 * Declares one model description owned by a parent IM4dDescr, bundling geometry, rotation
 * parameters, transformation, data item and textures with inherited attributes and previews. It
 * loads from a path or bytes, saves to a path, an array or a compound storage, swaps one packed
 * color for another, and lists light-emitting object and texture IDs.
 */
using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Abstract.CompoundFile;
using M3DToolBox.Abstract.DataItem;
using M3DToolBox.Abstract.RalneRen;
using M3DToolBox.Abstract.MathTypes;
using M3DToolBox.Abstract.Textures;

namespace M3DToolBox.Abstract;

public interface IM3dDescr : ICompoundBase
{
    IM4dDescr Parent { get; set; }

    string FileName { get; set; }

    string Name { get; set; }

    IModelDataContainer ModelContainer { get; set; }

    IUldDataItemRotateParams RotateParams { get; set; }

    ITransformation Transformation { get; set; }

    IDataItem DataItem { get; set; }

    IList<ITexture> Textures { get; set; }

    void LoadFile(string fileName);

    void LoadFile(byte[] data);

    void SaveFile(string fileName);

    byte[] SaveToArray();

    void ChangeColor(uint oldColor, uint newColor);

    IEnumerable<int> GetLeoIDs();

    IEnumerable<Guid> GetTextureIDs();

    void SerializeData(ICFStorage root);
}
