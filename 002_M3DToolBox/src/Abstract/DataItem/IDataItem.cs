/*
 * Declares a data item with a size and light-emitting objects, read per version with its owning
 * description.
 */
using M3DToolBox.Abstract.LEO;
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Abstract.DataItem;

public interface IDataItem
{
    Vector3D Size { get; set; }

    IList<ILightEmittingObject> Leos { get; set; }

    void Read(BinaryReader reader, int version, IM3dDescr parent);

    void Write(BinaryWriter writer);
}
