/*
 * Describes one polygon of a HuddleGeometry: an ordered list of indices into its Points, plus a
 * normal index and a material index. All three are serialized as Int32 values.
 */
using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace

namespace M3DToolBox.Impl._3DModel;

public class HuddleGeometrySurface
{
    #region Properties

    /// <summary>
    /// Indizes to the Vertices in HuddleGeometry.Points
    /// </summary>
    public IList<int> VertexIndices { get; set; }

    public int NormalIdx { get; set; }
    public int MaterialIdx { get; set; }

    #endregion

    /// <summary>
    /// The argument is only a capacity hint; the list starts empty and the reader adds the indices.
    /// </summary>
    public HuddleGeometrySurface(int numberVertices = 0)
    {
        VertexIndices = new List<int>(numberVertices);
    }
}
