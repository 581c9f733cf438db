using System;

namespace Structure
{
    /// <summary>
    /// A light-emitting object of a data item, as the luminaire data export collects it from a
    /// geometry combination.
    /// </summary>
    [Serializable]
    public class LEO
    {
    }
}
