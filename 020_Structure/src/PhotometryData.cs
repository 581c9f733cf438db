using System;

namespace Structure
{
    /// <summary>
    /// One row of the PhotometryData table: where a light-emitting object sits and how it is
    /// turned, its light distribution type and its factors.
    /// </summary>
    [Serializable]
    public class PhotometryData
    {
        public int ID { get; set; } = -1;

        public double PosX { get; set; }

        public double PosY { get; set; }

        public double PosZ { get; set; }

        public double RotX { get; set; }

        public double RotY { get; set; }

        public double RotZ { get; set; }

        /// <summary>
        /// The light distribution type (column LumDistTypeID).
        /// </summary>
        public int LumDistType { get; set; }

        public double DimValue { get; set; }

        public bool Emergency { get; set; }

        public int CIELightEmittingObjTypeID { get; set; }

        public double ParasiticPower { get; set; }

        public double FluxCorrectionFactor { get; set; }

        public bool LampCanOverridePhotometry { get; set; }

        public int LampUpdateFlag { get; set; }

        public int LDTInsertionSide { get; set; }
    }
}
