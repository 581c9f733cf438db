using System;

namespace Structure
{
    /// <summary>
    /// A light module: a geometry with channels of lamps.
    /// </summary>
    [Serializable]
    public class Module : Geometry
    {
    }
}
