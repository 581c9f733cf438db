using System.IO;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.Enums;
using M3DToolBox.Abstract.LEO;
using M3DToolBox.Constants;
using M3DToolBox.Extensions;
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Impl.LEO
{
    /// <summary>
    /// A light-emitting surface of a model: its transformation, 2D shape (int), name and, since the
    /// current M3D version, the flag to use its rotation (one byte).
    /// </summary>
    public class LightEmittingObject : ILightEmittingObject
    {
        public IM3dDescr Parent { get; }

        public Transformation Transformation { get; } = new Transformation();

        public Shape2D Shape2D { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool UseRotationInM3D { get; set; }

        public LightEmittingObject(IM3dDescr parent = null)
        {
            Parent = parent;
        }

        public void Read(BinaryReader reader, int version)
        {
            Transformation.Read(reader);
            Shape2D = reader.ReadEnum<Shape2D>();
            Name = reader.ReadUldString();
            // Files of the first version end the LEO after its name.
            if (version >= ConstantValues.CurrentM3DVersion)
                UseRotationInM3D = reader.ReadBoolean();
        }

        public void Write(BinaryWriter writer)
        {
            Transformation.Write(writer);
            writer.WriteEnum(Shape2D);
            writer.WriteUldString(Name);
            writer.Write(UseRotationInM3D);
        }
    }
}
