/*
 * Byte-count formulas for serialized structures. HuddleGeometry uses them to extend the stream
 * before writing, and the reader extensions use them to size their buffers. Each formula must
 * match the corresponding writer exactly, or a pre-sized stream ends up too long or too short.
 */
using M3DToolBox.Abstract.LEO;
using M3DToolBox.Abstract.Textures;
using M3DToolBox.Impl._3DModel;

namespace M3DToolBox.Extensions;

internal static class MxdSizeCalculator
{
    /// <summary>
    /// A fixed 76 bytes, plus the ULD size of the name, plus one byte.
    /// </summary>
    public static int SizeOfStream(ILightEmittingObject leo) => 76 + SizeOfStream(leo.Name) + sizeof(byte);

    /// <summary>
    /// Example: a surface with 3 vertex indices takes 4 + 3 * 4 + 8 = 24 bytes, exactly what
    /// WriteSurface fills.
    /// </summary>
    public static int SizeOfStream(HuddleGeometrySurface surface)
    {
        //VertexIndices.Count
        const int baseSize = sizeof(int);

        //VertexIndex
        var indexSize = surface.VertexIndices.Count * sizeof(int);

        //NormalIdx and MaterialIdx
        const int infoSize = 2 * sizeof(int);

        return baseSize + indexSize + infoSize;
    }

    /// <summary>
    /// Matches WriteUldString: "abc" takes 4 + 3 * 2 = 10 bytes, and null or empty takes just the
    /// 4-byte count.
    /// </summary>
    public static int SizeOfStream(string data) =>
        string.IsNullOrEmpty(data) ? sizeof(int) : sizeof(int) + (data.Length * sizeof(char));

    /// <summary>
    /// A fixed 84 bytes, plus the name's ULD size, plus 8 bytes for each spectrum value.
    /// </summary>
    public static int SizeOfStream(ITextureData data) =>
        84 + SizeOfStream(data.Name) + (data.Spectrum.SpectrumData.Count * sizeof(double));

    public static int SizeOfStream(ITexture data) => sizeof(int) + SizeOfStream(data.Params);
}

public static class SizeCalculator
{
    #region Constants

    /// <summary>
    /// A Guid is 16 bytes, Vector3D is 24, Vector2D is 16, and a transformation is nine doubles (72
    /// bytes).
    /// </summary>
    public const int SizeOfGuid = 16;
    public const int SizeOfVector3D = 3 * sizeof(double);
    public const int SizeOfTransformation = 9 * sizeof(double);
    public const int SizeOfVector2D = 2 * sizeof(double);

    #endregion

    public static int SizeOfUldString(this string data) =>
        string.IsNullOrEmpty(data) ? sizeof(int) : sizeof(int) + (data.Length * sizeof(char));
}
