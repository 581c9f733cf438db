/*
 * Holds a size, a position and a rotation vector and streams them in that fixed order. Read must
 * take the vectors in the order Write puts them, so changing one order without the other swaps the
 * fields on the next load.
 */
using System.IO;
using M3DToolBox.Abstract.MathTypes;
using M3DToolBox.Extensions;

namespace M3DToolBox.Impl.MathTypes
{
    /// <summary>
    /// Size, position and rotation, written in that order as three vectors
    /// (SizeCalculator.SizeOfTransformation bytes).
    /// </summary>
    public class Transformation : ITransformation
    {
        public Vector3D Size { get; set; } = new Vector3D();

        public Vector3D Position { get; set; } = new Vector3D();

        public Vector3D Rotation { get; set; } = new Vector3D();

        public void Read(BinaryReader reader)
        {
            Size = reader.ReadVector3D();
            Position = reader.ReadVector3D();
            Rotation = reader.ReadVector3D();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Size);
            writer.Write(Position);
            writer.Write(Rotation);
        }
    }
}
