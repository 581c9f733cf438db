using System;

namespace Structure
{
    /// <summary>
    /// A mounting type a geometry combination can be mounted in.
    /// </summary>
    [Serializable]
    public class MountingType
    {
    }
}
