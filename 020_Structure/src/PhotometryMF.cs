using System;

namespace Structure
{
    /// <summary>
    /// One row of the LightEmittingObjMF table: maintenance factors for four degrees of soiling
    /// after a maintenance interval.
    /// </summary>
    [Serializable]
    public class PhotometryMF
    {
        public int ID { get; set; } = -1;

        public double MaintenanceInterval { get; set; }

        public double MFVeryClean { get; set; }

        public double MFClean { get; set; }

        public double MFNormal { get; set; }

        public double MFDirty { get; set; }
    }
}
