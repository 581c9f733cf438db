/*
 * A plain serializable record of a geometry's type, 2D and 3D shape IDs, sizes, color and two
 * flags. Geometry uses it both as its record created on first write and as its shared default.
 * Fields without initializers start at 0, while ID starts at -1, Color at a fixed non-zero value,
 * IncludedInMeasurement at true and Rotatable at false. No setter checks its input; negative sizes
 * are filtered out in Geometry, not here.
 */
using System;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Serialization;

namespace Structure
{
    [Serializable]
    public class GeometryData
    {
        /// <summary>
        /// Geometry reports this -1 as GeoDataID while it has no record of its own.
        /// </summary>
        private int m_ID = -1;
        /// <summary>
        /// This starting color is what Geometry's Color getter returns while it has no record of
        /// its own.
        /// </summary>
        private int m_Color = 12632256;
        public int GeometryTypeID
        {
            get { return m_GeometryTypeID; }
            set { m_GeometryTypeID = value; }
        }
        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
        public int Shape2D
        {
            get { return m_Shape2D; }
            set { m_Shape2D = value; }
        }
        public int Shape3D
        {
            get { return m_Shape3D; }
            set { m_Shape3D = value; }
        }
        public double SizeX
        {
            get { return m_SizeX; }
            set { m_SizeX = value; }
        }
        public double SizeY
        {
            get { return m_SizeY; }
            set { m_SizeY = value; }
        }
        public double SizeZ
        {
            get { return m_SizeZ; }
            set { m_SizeZ = value; }
        }
        public int Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>
        /// Is the geometry taken into account for orientation measurements
        /// </summary>
        private bool m_IncludedInMeasurement = true;
        public bool IncludedInMeasurement
        {
            get { return m_IncludedInMeasurement; }
            set { m_IncludedInMeasurement = value; }
        }

        /// <summary>
        /// Decides whether the geometry can be rotated along its own x,y or z axis.
        /// </summary>
        private bool m_Rotatable = false;
        public bool Rotatable
        {
            get { return m_Rotatable; }
            set { m_Rotatable = value; }
        }

        private int m_GeometryTypeID;
        private int m_Shape2D;
        private int m_Shape3D;
        private double m_SizeX;
        private double m_SizeY;
        private double m_SizeZ;

        public GeometryData() { }

        /// <summary>
        /// Copies all ten properties one by one; every one is a value type, so the new record
        /// shares nothing with other, which must not be null.
        /// </summary>
        public GeometryData(GeometryData other) : this()
        {
            this.ID = other.ID;
            this.GeometryTypeID = other.GeometryTypeID;
            this.Shape2D = other.Shape2D;
            this.Shape3D = other.Shape3D;
            this.SizeX = other.SizeX;
            this.SizeY = other.SizeY;
            this.SizeZ = other.SizeZ;
            this.Color = other.Color;
            this.IncludedInMeasurement = other.IncludedInMeasurement;
            this.Rotatable = other.Rotatable;
        }
    }
}
