/*
 * GeometryCombi is a serializable GeometryGroup node holding lists of geometries, nested combis,
 * optional sets of each, and mounting types. Each list starts empty and can be replaced as a whole
 * through its setter. Clone makes a deep copy by writing the whole object graph through a
 * BinaryFormatter into memory and reading it back, so every object reachable from the combi must
 * be serializable. ModX, ModY and ModZ are declared with new and keep their own fields.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Structure
{
    [Serializable]
    public class GeometryCombi : BasicFilesObject, ICloneable
    {
        /// <summary>
        /// Serializes this instance into a memory stream, rewinds it and deserializes it, so the
        /// result shares no list or child object with the original; callers receive it as object
        /// and must cast it to GeometryCombi.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public object Clone()
        {
            object objectForClone;
            using (MemoryStream stream = new MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, this);
                // The position must go back to 0 before Deserialize, because Serialize leaves the
                // stream at its end.
                stream.Position = 0;
                objectForClone = formatter.Deserialize(stream);
                stream.Close();
            }

            return objectForClone;
        }


        public List<GeometryCombiOptional> GeometryCombiOptionals
        {
            get { return m_GeometryCombiOptinals; }
            set { m_GeometryCombiOptinals = value; }
        }

        public List<GeometryOptional> GeometryOptionals
        {
            get { return m_GeometryOptionals; }
            set { m_GeometryOptionals = value; }
        }

        new public GeometryModification ModX
        {
            get { return m_ModX; }
            set { m_ModX = value; }
        }

        new public GeometryModification ModY
        {
            get { return m_ModY; }
            set { m_ModY = value; }
        }

        new public GeometryModification ModZ
        {
            get { return m_ModZ; }
            set { m_ModZ = value; }
        }

        private List<GeometryOptional> m_GeometryOptionals = new List<GeometryOptional>();
        private List<Geometry> m_Geometries = new List<Geometry>();

        private List<GeometryCombiOptional> m_GeometryCombiOptinals = new List<GeometryCombiOptional>();
        private List<GeometryCombi> m_GeometryCombis = new List<GeometryCombi>();

        private List<MountingType> m_MountingTypes = new List<MountingType>();

        new private GeometryModification m_ModX = null;
        new private GeometryModification m_ModY = null;
        new private GeometryModification m_ModZ = null;

        public List<Geometry> Geometries
        {
            get { return m_Geometries; }
            set { m_Geometries = value; }
        }
        public List<GeometryCombi> GeometryCombis
        {
            get { return m_GeometryCombis; }
            set { m_GeometryCombis = value; }
        }
        public List<MountingType> MountingTypes
        {
            get { return m_MountingTypes; }
            set { m_MountingTypes = value; }
        }

        public GeometryCombi() : base() { NodeType = GroupElementType.GeometryGroup; }
        /// <summary>
        /// Unlike the parameterless constructor, this one assigns m_ID directly and makes no
        /// explicit base call.
        /// </summary>
        public GeometryCombi(int id)
        {
            m_ID = id;
            NodeType = GroupElementType.GeometryGroup;
        }
    }
}
