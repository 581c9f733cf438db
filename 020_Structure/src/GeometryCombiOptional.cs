/*
 * A serializable GeometryGroupOptional node that holds only a list of GeometryCombi objects; the
 * list starts empty and can be replaced through its setter.
 */
using System;
using System.Collections.Generic;

namespace Structure
{
    [Serializable]
    public class GeometryCombiOptional : BasicFilesObject
    {
        private List<GeometryCombi> m_OptionalGeometryCombis = new List<GeometryCombi>();

        public GeometryCombiOptional() : base() { NodeType = GroupElementType.GeometryGroupOptional; }

        public List<GeometryCombi> GeometryCombis
        {
            get { return m_OptionalGeometryCombis; }
            set { m_OptionalGeometryCombis = value; }
        }
    }
}
