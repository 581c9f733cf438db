/*
 * Geometry is a serializable structure node whose dimensions, shapes, color and flags live in a
 * GeometryData record that is created on first write. While no record of its own exists, those
 * getters read one static GeometryData holding the default values, and the first setter call
 * creates a private record to write into. Files of NodeSubType 6 are reached through M3D, and
 * PartName and RotationOrder go through the inherited dial-defined info helpers. Parent links two
 * geometries only when both have NodeSubType 4.
 */
using System;
using System.IO;

using OleDB = System.Data.OleDb.OleDbConnection;

namespace Structure
{
    [Serializable]
    public class Geometry : BasicFilesObject
    {
        /// <summary>
        /// Creates the private record on first write so that setters never write into the shared
        /// static default record; an existing record, including one assigned through GeoData, is
        /// kept.
        /// </summary>
        private void TestAndCreateGeoData()
        {
            if(m_GeoData == null)
            {
                m_GeoData = new GeometryData();
            }
        }
        #region -> GEO Compatibility with old DIAL Geometry class
        /// <summary>
        /// Returns the first non-null entry in Files with NodeSubType 6, or null when there is
        /// none; any later entries with that subtype cannot be reached through this property.
        /// </summary>
        public File M3D
        {
            get
            {
                foreach (File cFile in Files)
                {
                    if (cFile != null && cFile.NodeSubType == 6)
                    {
                        return cFile;
                    }
                }
                return null;
            }
            set
            {
                SetM3DFile(value);
            }
        }
        /// <summary>
        /// Only the first Files entry with NodeSubType 6 is replaced or removed. For example, with
        /// Files holding A and B, both of subtype 6, passing null removes A alone, so M3D then
        /// returns B; passing C puts C where A was, stamps it with subtype 6 and leaves B
        /// untouched.
        /// </summary>
        private void SetM3DFile(File m3DFile)
        {
            var Found = false;
            for (int i = 0; i < Files.Count; i++)
            {
                if (Files[i] != null && Files[i].NodeSubType == 6)
                {
                    if (m3DFile != null)
                    {
                        m3DFile.NodeSubType = 6;
                        Files[i] = m3DFile;
                        Found = true;
                        break;
                    }
                    else
                    {
                        Files.RemoveAt(i);
                        break;
                    }
                }
            }
            // When no subtype-6 entry existed, a non-null file is appended; null with no existing
            // entry leaves Files unchanged.
            if (!Found && m3DFile != null)
            {
                m3DFile.NodeSubType = 6;
                Files.Add(m3DFile);
            }
        }
        /// <summary>
        /// Exposes the backing record directly. It is null until a setter or this property assigns
        /// one, and setting it back to null makes the getters return the defaults again.
        /// </summary>
        public GeometryData GeoData
        {
            get { return m_GeoData; }
            set { m_GeoData = value; }
        }
        /// <summary>
        /// Like the properties below, this reads the private record if there is one and the static
        /// default record otherwise; this class never writes the default record, so a geometry with
        /// no record of its own reports ID -1.
        /// </summary>
        public int GeoDataID
        {
            get { return m_GeoData != null ? m_GeoData.ID : m_InitialGeoData.ID; }
            set { TestAndCreateGeoData(); m_GeoData.ID = value; }
        }
        public int GeometryTypeID
        {
            get { return m_GeoData != null ? m_GeoData.GeometryTypeID : m_InitialGeoData.GeometryTypeID; }
            set { TestAndCreateGeoData(); m_GeoData.GeometryTypeID = value ; }
        }
        public int Shape2D
        {
            get { return m_GeoData != null ? m_GeoData.Shape2D : m_InitialGeoData.Shape2D; }
            set { TestAndCreateGeoData(); m_GeoData.Shape2D = value; }
        }
        public int Shape3D
        {
            get { return m_GeoData != null ? m_GeoData.Shape3D : m_InitialGeoData.Shape3D; }
            set { TestAndCreateGeoData(); m_GeoData.Shape3D = value; }
        }
        /// <summary>
        /// Negative sizes are ignored without error: setting SizeX to -1 leaves both the value and
        /// the record untouched, while 0 is accepted and creates the record if needed.
        /// </summary>
        public double SizeX
        {
            get { return m_GeoData != null ? m_GeoData.SizeX : m_InitialGeoData.SizeX; }
            set { if (value >= 0) { TestAndCreateGeoData(); m_GeoData.SizeX = value; } }
        }
        public double SizeY
        { 
            get { return m_GeoData != null ? m_GeoData.SizeY : m_InitialGeoData.SizeY; }
            set { if (value >= 0) { TestAndCreateGeoData(); m_GeoData.SizeY = value; } }
        }
        public double SizeZ
        {
            get { return m_GeoData != null ? m_GeoData.SizeZ : m_InitialGeoData.SizeZ; }
            set { if (value >= 0) { TestAndCreateGeoData(); m_GeoData.SizeZ = value; } }
        }
        public GeometryModification ModX
        {
            get { return m_ModX; }
            set { m_ModX = value; }
        }
        public GeometryModification ModY
        {
            get { return m_ModY; }
            set { m_ModY = value; }
        }
        public GeometryModification ModZ
        {
            get { return m_ModZ; }
            set { m_ModZ = value; }
        }
        public int Color
        {
            get { return m_GeoData != null ? m_GeoData.Color : m_InitialGeoData.Color; }
            set { TestAndCreateGeoData(); m_GeoData.Color = value; }
        }
        public Spectrum SpectrumRef
        {
            get { return m_SpectrumRef; }
            set { m_SpectrumRef = value; }

        }
        #endregion
        private GeometryModification m_ModX = null;
        private GeometryModification m_ModY = null;
        private GeometryModification m_ModZ = null;
        private Spectrum m_SpectrumRef = null;
        /// <summary>
        /// One default instance shared by every Geometry and only ever read here, which is why
        /// every setter calls TestAndCreateGeoData before writing.
        /// </summary>
        private static readonly GeometryData m_InitialGeoData = new GeometryData();
        private GeometryData m_GeoData = null;

        public string PartName
        {
            get { return GetDialDefinedInfoValue(StructureEnums.InfoTypes.DDT_FARBWERTEAUSWAHL_FOCORopetITEMMS, string.Empty); }
            set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.DDT_FARBWERTEAUSWAHL_FOCORopetITEMMS, value); }
        }

        /// <summary>
        /// Stored as a numeric info value with 4.0 passed as the fallback; the cast cuts the double
        /// toward zero, so a stored 2.7 reads as 2.
        /// </summary>
        public int RotationOrder
        {
            get { return (int)GetDialDefinedInfoValue(StructureEnums.InfoTypes.DDT_ROTATION_ORDER, 4.0); }
            set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.DDT_ROTATION_ORDER, (double)value); }
        }

        Geometry m_Parent;
        /// <summary>
        /// Null may be assigned at any time, but a non-null parent is accepted only when this
        /// geometry and the parent both have NodeSubType 4; the check runs only at assignment, so
        /// later subtype changes are not checked again.
        /// </summary>
        public Geometry Parent
        {
            get { return m_Parent; }
            set
            {
                if (value != null && (NodeSubType != 4 || value.NodeSubType != 4))
                    throw new InvalidOperationException("Both Geometry objects must have NodeSubType LuminaireCase!");

                m_Parent = value;
            }
        }

        public bool IncludedInMeasurement
        {
            get { return m_GeoData != null ? m_GeoData.IncludedInMeasurement : m_InitialGeoData.IncludedInMeasurement; }
            set { TestAndCreateGeoData(); m_GeoData.IncludedInMeasurement = value; }
        }

        public bool Rotatable
        {
            get { return m_GeoData != null ? m_GeoData.Rotatable : m_InitialGeoData.Rotatable; }
            set { TestAndCreateGeoData(); m_GeoData.Rotatable = value; }
        }

        public Geometry()
            : base()
        {
            NodeType = GroupElementType.Geometry;
        }
        public Geometry(int id)
        {
            NodeType = GroupElementType.Geometry;
            ID = id;
        }
    }
}
