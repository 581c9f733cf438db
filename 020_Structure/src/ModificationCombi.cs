using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// The modifications an accessory combination makes to an article.
    /// </summary>
    [Serializable]
    public class ModificationCombi : BasicObject
    {
        public List<Modification> Modifications { get; set; } = new List<Modification>();
    }
}
