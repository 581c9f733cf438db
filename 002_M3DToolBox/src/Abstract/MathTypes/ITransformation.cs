/*
 * Declares size, position and rotation vectors that are read from and written to binary streams.
 */
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Abstract.MathTypes;

public interface ITransformation
{
    Vector3D Size { get; set; }

    Vector3D Position { get; set; }

    Vector3D Rotation { get; set; }

    void Read(BinaryReader reader);

    void Write(BinaryWriter writer);
}
