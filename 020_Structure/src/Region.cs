using System;
using System.Collections.Generic;
using System.Linq;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A region an article can be assigned to: its name (language dependent) and its countries.
    /// </summary>
    [Serializable]
    public class Region : BasicObject
    {
        public Region()
        {
            NodeType = (int)NodeTypes.Region;
        }

        public HashSet<Country> Countries { get; set; } = new HashSet<Country>();

        /// <summary>
        /// The region's name in the language, empty when it has none.
        /// </summary>
        public string GetName(int langID)
        {
            LanguageDependentInformation name = LangDepInfos.FirstOrDefault(x => x.InformationTypeID == (int)InformationType.RegionName);
            return name != null ? name.GetContent(langID) : string.Empty;
        }
    }
}
