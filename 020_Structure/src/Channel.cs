using System;

namespace Structure
{
    /// <summary>
    /// A channel of a module.
    /// </summary>
    [Serializable]
    public class Channel : BasicObject
    {
    }
}
