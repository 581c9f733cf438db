using System;
using System.Collections.Generic;
using StructureEnums;

namespace Structure.LUMsearchManufFeatures.Container
{
    /// <summary>
    /// An application field of the search: its texts, informations and files as an ordered
    /// content list, like a group.
    /// </summary>
    [Serializable]
    public class LUMsearchApplication : Group
    {
    }
}
