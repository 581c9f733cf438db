/*
 * Declares a mesh of points, texture coordinates, normals, surfaces and materials with a major and
 * minor version and a double-sided flag, read from and written to binary streams.
 */
using M3DToolBox.Impl._3DModel;
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Abstract._3DModel;

public interface IHuddleGeometry
{
    int VersionMajor { get; set; }

    int VersionMinor { get; set; }

    IList<Vector3D> Points { get; set; }

    IList<Vector2D> TextureCoordinates { get; set; }

    IList<Vector3D> Normals { get; set; }

    IList<HuddleGeometrySurface> Surfaces { get; set; }

    IList<IHuddleMaterial> Materials { get; set; }

    bool IsDoubleSided { get; set; }

    void ReadGeometry(BinaryReader reader);

    void WriteGeometry(BinaryWriter writer);
}
