using System;

namespace Structure
{
    /// <summary>
    /// An entry of an ordered content list (information, language dependent information or file)
    /// with its sort number.
    /// </summary>
    [Serializable]
    public class NumberedObject
    {
        public int SortNo { get; set; }

        public object Content { get; set; }
    }
}
