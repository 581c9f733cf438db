using System;
using System.Collections.Generic;
using System.Linq;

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

        public bool Emergency
        {
            get { return PhotoData != null && PhotoData.Emergency; }
        }

        public bool LampCanOverridePhotometry
        {
            get { return PhotoData != null && PhotoData.LampCanOverridePhotometry; }
        }

        /// <summary>
        /// The light distribution: the first file whose NodeSubType is Photometry, or null.
        /// </summary>
        public File LDC
        {
            get { return Files.FirstOrDefault(file => file != null && file.NodeSubType == (int)StructureEnums.Node.TreeFileType.Photometry); }
        }
    }
}
