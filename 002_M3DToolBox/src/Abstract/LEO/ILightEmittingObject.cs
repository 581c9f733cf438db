/*
 * Declares a light-emitting object of an IM3dDescr with a transformation, a 2D outline shape and a
 * name, read per format version and written back.
 */
using M3DToolBox.Abstract.Enums;
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Abstract.LEO;

public interface ILightEmittingObject
{
    IM3dDescr Parent { get; }

    Transformation Transformation { get; }

    Shape2D Shape2D { get; set; }

    string Name { get; set; }

    bool UseRotationInM3D { get; set; }

    void Read(BinaryReader reader, int version);

    void Write(BinaryWriter writer);
}
