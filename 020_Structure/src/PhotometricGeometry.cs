using System;
using System.Collections.Generic;
using System.Linq;
using StructureEnums;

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

        /// <summary>
        /// The rotation of the light distribution about the vertical axis, in degrees: the
        /// photometry data's RotZ (0 without photometry data).
        /// </summary>
        public double LDCRotation
        {
            get { return PhotoData != null ? PhotoData.RotZ : 0; }
        }

        /// <summary>
        /// The light distribution type (LumDistTypeID) of the photometry data, 0 without one.
        /// </summary>
        public int LumDistType
        {
            get { return PhotoData != null ? PhotoData.LumDistType : 0; }
        }

        /// <summary>
        /// How the surface's geometry overrides the model's: the numeric content of its information
        /// of type OverrideModelGeometry, Off when it has none.
        /// </summary>
        public OverrideModelGeometryEnum OverrideModelGeometryEnum
        {
            get
            {
                Information info = Infos.FirstOrDefault(i => i.InformationTypeID == (int)InfoTypes.OverrideModelGeometry);
                return info != null ? (OverrideModelGeometryEnum)(int)info.NumericContent : OverrideModelGeometryEnum.Off;
            }
        }
    }
}
