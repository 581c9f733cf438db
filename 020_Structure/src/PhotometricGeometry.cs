using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// A light-emitting object of a luminaire: a geometry with its photometry data, the heights
    /// of its light-emitting surface in the four C planes and its maintenance factors.
    /// </summary>
    [Serializable]
    public class PhotometricGeometry : Geometry
    {
        public PhotometryData PhotoData { get; set; }

        public GeometryHeightLEO CHeights { get; set; }

        public List<PhotometryMF> PhotometryMFs { get; set; }
    }
}
