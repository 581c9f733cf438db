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
        public Module()
        {
            NodeType = (int)NodeTypes.Module;
        }

        /// <summary>
        /// The module's own geometries (e.g. its light-emitting object), linked below it.
        /// </summary>
        public List<Geometry> Geometries { get; set; } = new List<Geometry>();

        /// <summary>
        /// In their order below the module.
        /// </summary>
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
