using System;
using System.Collections.Generic;

namespace Structure.ULDAccessories
{
    /// <summary>
    /// Accessory data of a luminaire-data (ULD) export that is filled in later: each callback
    /// supplies one part when called. The list is process-wide; DBA.ClearCache empties it.
    /// </summary>
    public static class LazyULDAccessories
    {
        public static readonly List<Action> CallBacks = new List<Action>();
    }
}
