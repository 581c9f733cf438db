using System;
using System.Collections.Generic;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A light module: a geometry with channels of lamps.
    /// </summary>
    [Serializable]
    public class Module : Geometry
    {
        public List<Geometry> Geometries { get; set; } = new List<Geometry>();

        public List<Channel> Channels { get; set; } = new List<Channel>();

        public string GetName(int langID = 0)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.Name, langID);
        }

        /// <summary>
        /// The module's total load in W, 0 when none is stored.
        /// </summary>
        public double TotalLoad
        {
            get { return GetDialDefinedInfoValue(InfoTypes.TotalLoad, 0.0); }
        }
    }
}
