/*
 * Declares per-axis rotation data with a rotatable flag, read from and written to binary.
 */
using M3DToolBox.Impl.RalneRen;

namespace M3DToolBox.Abstract.RalneRen;

public interface IUldDataItemRotateParams
{
    AxisData[] AxisParams { get; set; }

    bool IsRotatable { get; }

    void Read(BinaryReader reader);

    void Write(BinaryWriter writer);
}
