/*
 * A serializable GeometryOptional node that holds only a replaceable list of Geometry objects,
 * which starts empty.
 */
using System;
using System.Collections.Generic;

namespace Structure
{
    [Serializable]
    public class GeometryOptional : BasicFilesObject
    {
        private List<Geometry> m_OptionalGeometries = new List<Geometry>();

        public GeometryOptional() : base() { NodeType = GroupElementType.GeometryOptional; }

        public List<Geometry> Geometries
        {
            get { return m_OptionalGeometries; }
            set { m_OptionalGeometries = value; }
        }
    }
}
