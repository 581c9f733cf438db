/*
 * Holds a huddle mesh in memory (points, texture coordinates, normals, indexed surfaces, materials
 * and a double-sided flag) and converts it to and from one binary block. ReadGeometry and
 * WriteGeometry walk the same fixed sequence: header text, version pair, three vector lists,
 * surfaces, materials, then the flag. Any change to one order must be mirrored in the other.
 * Reading replaces the vector lists but appends to Surfaces and Materials, so reading twice into
 * one instance accumulates surfaces and materials. Before each block, several writers extend the
 * stream to the block's predicted end.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Exceptions;
using M3DToolBox.Extensions;
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Impl._3DModel;

public class HuddleGeometry : IHuddleGeometry
{
    #region Constants

    /// <summary>
    /// ReadHeader accepts only version 1.0.
    /// </summary>
    private const int VERSION_MAJOR = 1;
    private const int VERSION_MINOR = 0;

    #endregion

    #region Properties

    /// <summary>
    /// WriteHeader writes these properties, not the constants. A freshly constructed instance
    /// therefore writes 0.0, which ReadHeader rejects, unless the caller sets 1 and 0 first.
    /// </summary>
    public int VersionMajor { get; set; }
    public int VersionMinor { get; set; }

    public IList<Vector3D> Points { get; set; }
    public IList<Vector2D> TextureCoordinates { get; set; }
    public IList<Vector3D> Normals { get; set; }

    public IList<HuddleGeometrySurface> Surfaces { get; set; }
    public IList<IHuddleMaterial> Materials { get; set; }

    public bool IsDoubleSided { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// All lists start empty, so writing a new instance produces zero counts, not null references.
    /// </summary>
    public HuddleGeometry()
    {
        Points = [];
        TextureCoordinates = [];
        Normals = [];
        Surfaces = [];
        Materials = [];
    }

    #endregion

    #region Read

    internal void ReadHeader(BinaryReader reader)
    {
        VersionMajor = reader.ReadInt32();
        VersionMinor = reader.ReadInt32();

        if (VersionMajor != VERSION_MAJOR ||
            VersionMinor != VERSION_MINOR)
        {
            throw new InvalidHuddleVersionException("Invalid version in huddle header found");
        }
    }

    private void WriteHeader(BinaryWriter writer)
    {
        writer.Write(VersionMajor);
        writer.Write(VersionMinor);
    }

    private void ReadPoints(BinaryReader reader) { Points = ReadVector3Ds(reader); }

    private void ReadNormals(BinaryReader reader) { Normals = ReadVector3Ds(reader); }

    /// <summary>
    /// The layout is an Int32 count followed by that many 24-byte vectors. A negative count throws
    /// from the array allocation.
    /// </summary>
    private IList<Vector3D> ReadVector3Ds(BinaryReader reader)
    {
        var numberOfVectors = reader.ReadInt32();
        var vectors = new Vector3D[numberOfVectors];

        for (var i = 0; i < numberOfVectors; i++)
        {
            vectors[i] = reader.ReadVector3D();
        }

        return new List<Vector3D>(vectors);
    }

    private void WritePoints(BinaryWriter writer)
    {
        WriteVector3Ds(writer, Points);
    }

    private void WriteNormals(BinaryWriter writer)
    {
        WriteVector3Ds(writer, Normals);
    }

    private void WriteVector3Ds(BinaryWriter writer, IList<Vector3D> vectors)
    {
        // Example: 2 points extend the stream to position + 4 + 48 = 52 bytes. Because the length
        // is set from the current position, any earlier overshoot is trimmed here.
        writer.BaseStream.SetLength(writer.BaseStream.Position + sizeof(int) + vectors.Count * 3 * sizeof(double));

        writer.Write(vectors.Count);

        for (var i = 0; i < vectors.Count; i++)
        {
            writer.Write(vectors[i]);
        }
    }

    private void ReadTextureCoordinates(BinaryReader reader) { TextureCoordinates = ReadVector2Ds(reader); }

    private IList<Vector2D> ReadVector2Ds(BinaryReader reader)
    {
        var numberOfVectors = reader.ReadInt32();
        var vectors = new Vector2D[numberOfVectors];

        for (var i = 0; i < numberOfVectors; i++)
        {
            vectors[i] = reader.ReadVector2D();
        }

        return new List<Vector2D>(vectors);
    }

    private void WriteTextureCoordinates(BinaryWriter writer)
    {
        WriteVector2Ds(writer, TextureCoordinates);
    }

    private void WriteVector2Ds(BinaryWriter writer, IList<Vector2D> vectors)
    {
        writer.BaseStream.SetLength(writer.BaseStream.Position + sizeof(int) + vectors.Count * 2 * sizeof(double));

        writer.Write(vectors.Count);

        for (var i = 0; i < vectors.Count; i++)
        {
            writer.Write(vectors[i]);
        }
    }

    /// <summary>
    /// Each surface is read as a vertex count, that many Int32 indices, then the normal index and
    /// the material index, matching WriteSurface.
    /// </summary>
    private void ReadSurfaces(BinaryReader reader)
    {
        var numberOfSurfaces = reader.ReadInt32();
        for (var i = 0; i < numberOfSurfaces; i++)
        {
            var numberVertices = reader.ReadInt32();

            var surface = new HuddleGeometrySurface(numberVertices);
            for (var j = 0; j < numberVertices; j++)
            {
                surface.VertexIndices.Add(reader.ReadInt32());
            }

            surface.NormalIdx = reader.ReadInt32();
            surface.MaterialIdx = reader.ReadInt32();

            Surfaces.Add(surface);
        }
    }

    private void WriteSurfaces(BinaryWriter writer)
    {
        // Extends the stream to the end of the surface block, using the same per-surface sizes
        // that WriteSurface fills.
        writer.BaseStream.SetLength(writer.BaseStream.Position + sizeof(int) + Surfaces.Sum(t => MxdSizeCalculator.SizeOfStream(t)));

        writer.Write(Surfaces.Count);

        for (var i = 0; i < Surfaces.Count; i++)
        {
            var surface = Surfaces[i];
            WriteSurface(writer, surface);
        }
    }

    /// <summary>
    /// The whole surface is packed into one array of exactly MxdSizeCalculator's size. The layout
    /// is count, indices, NormalIdx, MaterialIdx, all little-endian Int32.
    /// </summary>
    private static void WriteSurface(BinaryWriter writer, HuddleGeometrySurface surface)
    {
        // PERF: Serialize the entire surface into a single span to reduce Write calls on the stream.
        var length = MxdSizeCalculator.SizeOfStream(surface);
        Span<byte> span =
            new byte[length];

        var pos = 0;
        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(span.Slice(pos, sizeof(int)),
            surface.VertexIndices.Count);
        pos += sizeof(int);

        for (var i = 0; i < surface.VertexIndices.Count; i++)
        {
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(span.Slice(pos, sizeof(int)),
                surface.VertexIndices[i]);
            pos += sizeof(int);
        }

        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(span.Slice(pos, sizeof(int)), surface.NormalIdx);
        pos += sizeof(int);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(span.Slice(pos, sizeof(int)),
            surface.MaterialIdx);

        writer.BaseStream.Write(span); // Single write operation
    }

    /// <summary>
    /// Each material reads its own fields in the order HuddleMaterial.Write uses.
    /// </summary>
    private void ReadMaterials(BinaryReader reader)
    {
        var numberOfMaterials = reader.ReadInt32();
        for (var i = 0; i < numberOfMaterials; i++)
        {
            var material = new HuddleMaterial();
            material.Read(reader);

            Materials.Add(material);
        }
    }

    /// <summary>
    /// This block is not pre-sized, so the stream simply grows as each material writes.
    /// </summary>
    private void WriteMaterials(BinaryWriter writer)
    {
        writer.Write(Materials.Count);

        for (var i = 0; i < Materials.Count; i++)
        {
            Materials[i].Write(writer);
        }
    }

    [SuppressMessage("Major Code Smell", "S4136:Method overloads should be grouped together",
        Justification = "<Pending>")]
    public void ReadGeometry(BinaryReader reader)
    {
        // Skips the header text without checking it; one byte per ASCII character matches what
        // WriteGeometry emits. The seek is absolute, so the block must start at stream offset
        // zero.
        _ = reader.BaseStream.Seek(ModelDataContainer.HUDDLE_HEADER.Length, SeekOrigin.Begin);

        ReadHeader(reader);

        ReadPoints(reader);
        ReadTextureCoordinates(reader);
        ReadNormals(reader);

        ReadSurfaces(reader);
        ReadMaterials(reader);

        IsDoubleSided = reader.ReadBoolean();

        // Throws ParsingException if anything follows the double-sided flag.
        reader.CheckForParsingError();
    }

    public void WriteGeometry(BinaryWriter writer)
    {
        // For the 13-character header, GetMaxByteCount returns 42, so the stream is extended by 8
        // + 42 = 50 bytes. That is more than the 21 actually written, but WritePoints resets the
        // length from the real position.
        var headerSize = Encoding.UTF8.GetMaxByteCount(ModelDataContainer.HUDDLE_HEADER.Length);
        writer.BaseStream.SetLength(writer.BaseStream.Position + (2 * sizeof(int)) + headerSize);

        // Char arrays go through the writer's encoding, UTF-8 by default, giving 13 bytes for this
        // ASCII header.
        writer.Write(ModelDataContainer.HUDDLE_HEADER.ToCharArray());
        WriteHeader(writer);

        WritePoints(writer);
        WriteTextureCoordinates(writer);
        WriteNormals(writer);

        WriteSurfaces(writer);

        WriteMaterials(writer);

        writer.Write(IsDoubleSided);
    }

    #endregion
}
