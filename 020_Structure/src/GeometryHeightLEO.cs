/*
 * A serializable holder for an ID and four height values labelled by the angles C0, C90, C180 and
 * C270, with a copy constructor.
 */
using System;

using OleDB = System.Data.OleDb.OleDbConnection;


namespace Structure
{
    [Serializable]
    public class GeometryHeightLEO
    {
        /// <summary>
        /// ID starts at -1, and the four heights start at 0.
        /// </summary>
        private int m_ID = -1;
        private double m_HeightC0;
        private double m_HeightC180;
        private double m_HeightC270;
        private double m_HeightC90;

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
        public double HeightC0
        {
            get { return m_HeightC0; }
            set { m_HeightC0 = value; }
        }
        public double HeightC90
        {
            get { return m_HeightC90; }
            set { m_HeightC90 = value; }
        }
        public double HeightC180
        {
            get { return m_HeightC180; }
            set { m_HeightC180 = value; }
        }
        public double HeightC270
        {
            get { return m_HeightC270; }
            set { m_HeightC270 = value; }
        }

        public GeometryHeightLEO() { }

        /// <summary>
        /// Copies the ID and all four heights field by field; other must not be null, and the copy
        /// is independent because every field is a value type.
        /// </summary>
        public GeometryHeightLEO(GeometryHeightLEO other) : this()
        {
            this.ID = other.ID;

            this.HeightC0 = other.HeightC0;
            this.HeightC90 = other.HeightC90;
            this.HeightC180 = other.HeightC180;
            this.HeightC270 = other.HeightC270;
        }
    }
}
